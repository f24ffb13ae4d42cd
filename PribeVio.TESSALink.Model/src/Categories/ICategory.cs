/*
 * Read-only category with an optional parent, given both as a reference and as an id. Its tags are
 * held as id strings, one names string and references.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Categories
{
    public interface ICategory : IAggregateRoot
    {
        string Description { get; }
        string Name { get; }
        IdNameValueObject ParentCategory { get; }
        string ParentCategoryId { get; }
        string[] TagIds { get; }
        string TagNames { get; }
        IdNameValueObject[] Tags { get; }
    }
}
