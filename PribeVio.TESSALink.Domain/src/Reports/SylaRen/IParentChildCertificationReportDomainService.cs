using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.SylaRen
{
    /// <summary>
    /// Contract of the parent child certification report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IParentChildCertificationReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
