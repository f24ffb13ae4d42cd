using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.SylaRen
{
    /// <summary>
    /// Contract of the dnv certification report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IDNVCertificationReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
