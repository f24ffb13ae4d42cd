/*
 * Describes a named set of Options entries tied to one report through ReportId.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.ReportOptions
{
    public interface IReportOption : IAggregateRoot
    {
        string Name { get; }
        Options[] Options { get; }
        string ReportId { get; }

    }
}
