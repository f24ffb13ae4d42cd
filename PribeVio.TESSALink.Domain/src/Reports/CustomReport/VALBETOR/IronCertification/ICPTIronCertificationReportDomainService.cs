using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.VALBETOR.IronCertification
{
    /// <summary>
    /// Contract of the cpt iron certification report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ICPTIronCertificationReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
