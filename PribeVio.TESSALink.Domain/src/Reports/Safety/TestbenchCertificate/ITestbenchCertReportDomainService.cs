using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate;

namespace PribeVio.TESSALink.Domain.Reports.Safety.TestbenchCertificate
{
    /// <summary>
    /// Contract of the testbench cert report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ITestbenchCertReportDomainService : IReportDomainService<ITestbenchCertificateReportInputParameters>
    {
    }
}
