using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.FailedIron
{
    /// <summary>
    /// Contract of the inventory progress report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IInventoryProgressReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
