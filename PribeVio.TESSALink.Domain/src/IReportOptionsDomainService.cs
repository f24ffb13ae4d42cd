namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.ReportOptions;
    using System.Threading.Tasks;

    /// <summary>
    /// ReportOption type domain service contract
    /// </summary>
    public interface IReportOptionsDomainService : IDomainService
    {
        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="reportId">The Report id.</param>
        /// <returns></returns>
        Task<ReportOption> GetByReportId(string reportId);

        /// <summary>
        /// Checks the option visible.
        /// </summary>
        /// <param name="reportId">The report id.</param>
        /// <param name="optionName">Name of the option.</param>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<bool> CheckReportOptionVisible(string reportId, string optionName, string tenantId);
    }
}
