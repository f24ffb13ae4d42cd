using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetLists
{
    /// <summary>
    /// Request body of the asset list.
    /// </summary>
    public interface IAssetListInputMessage : IAssetListMessage, IInputMessage
    {
    }
}
