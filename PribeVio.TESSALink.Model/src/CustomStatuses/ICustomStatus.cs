/*
 * Named custom status tied to the built-in AssetStatusType that it is based on.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Model.CustomStatuses
{
    public interface ICustomStatus : IAggregateRoot
    {
        AssetStatusType BasedOn { get; }
        string Name { get; }
    }
}
