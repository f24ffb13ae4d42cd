namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Jobs.Reporting;
    using PribeVio.TESSALink.Model.ScheduledReports;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Scheduled report domain service contract
    /// </summary>
    public interface IScheduledReportDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="scheduleReport">The schedule report.</param>
        /// <returns></returns>
        Task<IScheduledReport> CreateNew(string tenantId, IScheduledReport scheduleReport);

        /// <summary>
        /// Executes the scheduled reports.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="scheduledReportIds">The scheduled report ids.</param>
        /// <returns></returns>
        Task ExecuteScheduledReports(string tenantId, string[] scheduledReportIds);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<IScheduledReport[]> GetAll(string tenantId, Boolean certBook = false);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<IScheduledReport> GetById(string tenantId, string id);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<IScheduledReport[]> Search(string tenantId, Ignite.Search.ISearchCriteria<ScheduledReport> searchCriteria, Boolean certBook = false);

        /// <summary>
        /// Sends the report email.
        /// </summary>
        /// <param name="scheduledReport">The scheduled report.</param>
        /// <param name="reportName">Name of the report.</param>
        /// <param name="report">The report.</param>
        /// <param name="reportOutputFormat">The report output format.</param>
        /// <returns></returns>
        Task SendReportEmail(ScheduledReport scheduledReport, string reportName, byte[] report, ReportOutputFormat reportOutputFormat);

        /// <summary>
        /// Updates the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="scheduleReport">The schedule report.</param>
        /// <returns></returns>
        Task<IScheduledReport> Update(string tenantId, string id, IScheduledReport scheduleReport);
    }
}
