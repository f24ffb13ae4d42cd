/*
 * Reads report option records to decide whether a named option of a report is shown for a tenant,
 * and to fetch a report's option record. Neither query takes a tenant argument, so tenant scope
 * comes only from each option's TenantIds list.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.ReportOptions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// The report options domain service.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainService{PribeVio.TESSALink.Model.ReportOptions.ReportOption}" />
    /// <seealso cref="PribeVio.TESSALink.Domain.IReportOptionsDomainService" />
    public class ReportOptionsDomainService : DomainService<ReportOption>, IReportOptionsDomainService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportOptionsDomainService" /> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        public ReportOptionsDomainService(IApplicationContext applicationContext) : base(applicationContext)
        {
        }

        /// <summary>
        /// Checks report option visible.
        /// </summary>
        /// <param name="reportId">The report identifier.</param>
        /// <param name="optionName">Name of the option.</param>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        public async Task<bool> CheckReportOptionVisible(string reportId, string optionName, string tenantId)
        {
            // Returns true only when some record for the report holds an option with exactly this
            // name whose TenantIds contains the tenant. A tenant missing from the list, or no
            // record for the report, gives false.
            return await Repository.Exists(c => c.ReportId == reportId && c.Options.Any(x => x.OptionName == optionName && x.TenantIds.Contains(tenantId)));
        }

        /// <summary>
        /// Gets the by report identifier.
        /// </summary>
        /// <param name="reportId">The report identifier.</param>
        /// <returns></returns>
        public async Task<ReportOption> GetByReportId(string reportId)
        {
            // Returns the first record for the report, or null when there is none; any further
            // records with the same report id are ignored.
            return (await Repository.Find(c => c.ReportId == reportId)).FirstOrDefault();
        }
    }
}
