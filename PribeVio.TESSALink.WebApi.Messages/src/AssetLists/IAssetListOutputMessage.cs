using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetLists;

namespace PribeVio.TESSALink.WebApi.Messages.AssetLists
{
    /// <summary>
    /// Response shape of the asset list. It reads as IAssetList, so the domain factory can copy
    /// from it.
    /// </summary>
    public interface IAssetListOutputMessage : IAssetListMessage, IOutputMessage, IAssetList
    {
    }
}
