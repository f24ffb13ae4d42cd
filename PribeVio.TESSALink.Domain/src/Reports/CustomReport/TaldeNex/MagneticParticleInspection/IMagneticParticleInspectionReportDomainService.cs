using System.Threading.Tasks;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.MagneticParticleInspection
{
    /// <summary>
    /// The magnetic particle inspection report domain service.
    /// </summary>
    public interface IMagneticParticleInspectionReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
        /// <summary>
        /// Converts to report data.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="forms">The forms.</param>
        /// <param name="reportTemplateId">The report template identifier.</param>
        /// <returns></returns>
        Task<MagneticParticleInspectionReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId);
    }
}
