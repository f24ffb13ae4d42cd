/*
 * Read-only named list of asset ids, with a string naming whom the list is assigned to.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.AssetLists
{
    public interface IAssetList : IAggregateRoot
    {
        string[] AssetIds { get; }
        string AssignedTo { get; }
        string Name { get; }
    }


}
