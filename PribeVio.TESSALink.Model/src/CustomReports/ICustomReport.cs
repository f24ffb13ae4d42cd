/*
 * Named custom report with a code, a permission string, and options that may be an object of any
 * shape.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.CustomReports
{
    public interface ICustomReport : IAggregateRoot
    {
        string Code { get; }
        string Name { get; }
        object Options { get; }
        string Permission { get; }
    }
}
