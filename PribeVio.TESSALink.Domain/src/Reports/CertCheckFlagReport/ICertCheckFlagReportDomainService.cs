using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CertCheckFlagReport
{
    /// <summary>
    /// Contract of the cert check flag report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ICertCheckFlagReportDomainService : IReportDomainService<ICertCheckFlagReportInputParameters>
    {
    }
}
