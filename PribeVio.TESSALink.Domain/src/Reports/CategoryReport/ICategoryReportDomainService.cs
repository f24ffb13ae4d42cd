using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.CategoryReport;

namespace PribeVio.TESSALink.Domain.Reports.CategoryReport
{
    /// <summary>
    /// Contract of the category report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ICategoryReportDomainService : IReportDomainService<ICategoryReportInputParameter>
    {
    }
}
