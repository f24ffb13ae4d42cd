using System.Threading.Tasks;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockMain
{
    /// <summary>
    /// The traveling block main report domain service.
    /// </summary>
    public interface ITravelingBlockMainReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
        /// <summary>
        /// Converts to report data.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="forms">The forms.</param>
        /// <returns></returns>
        Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms);
    }
}
