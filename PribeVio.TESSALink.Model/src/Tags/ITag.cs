using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Tags
{
    /// <summary>
    /// A tag (category label) shared by all tenants. Tenants opt in to a tag by listing its id in
    /// their Tags array; assets, templates and categories point at it by id.
    /// </summary>
    public interface ITag : IAggregateRoot
    {
        string Name { get; }
    }
}
