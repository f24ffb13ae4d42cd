using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.ReorderEmailReport;

namespace PribeVio.TESSALink.Domain.Reports.ReorderEmailReport
{
    /// <summary>
    /// Contract of the reorder email report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IReorderEmailReportDomainService : IReportDomainService<IReorderEmailParameters>
    {
    }
}
