/*
 * Named attribute definition with the data type that its values take.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Attributes
{
    public interface IAttribute : IAggregateRoot
    {
        AttributeDataType DataType { get; }
        string Name { get; }
    }
}
