/*
 * Describes a manufacturer record whose only own member is a read-only Name.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Manufacturers
{
    public interface IManufacturer : IAggregateRoot
    {
        string Name { get; }
    }
}
