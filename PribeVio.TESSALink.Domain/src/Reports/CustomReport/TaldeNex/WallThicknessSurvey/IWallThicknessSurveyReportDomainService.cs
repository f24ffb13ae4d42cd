using System.Threading.Tasks;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.WallThicknessSurvey;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.WallThicknessSurvey
{
    /// <summary>
    /// The wall thickness survey report domain service.
    /// </summary>
    public interface IWallThicknessSurveyReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
        /// <summary>
        /// Converts to report data.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="forms">The forms.</param>
        /// <param name="reportTemplateId">The report template identifier.</param>
        /// <returns></returns>
        Task<WallThicknessSurveyReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId);
    }
}
