/*
 * Declares a slips report service that extends the generic report contract over safety report
 * input parameters. It also converts a tenant's array of forms into a critical load path report
 * model.
 */
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Slips
{
    public interface ISlipsReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
        Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms);
    }
}
