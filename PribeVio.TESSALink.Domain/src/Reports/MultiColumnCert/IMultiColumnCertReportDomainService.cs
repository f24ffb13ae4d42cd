using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.MultiColumnCert
{
    /// <summary>
    /// Contract of the multi column cert report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IMultiColumnCertReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
