using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetLists
{
    /// <summary>
    /// Fields of the asset list message, shared by its input and output forms.
    /// </summary>
    public interface IAssetListMessage : IMessage
    {
    }
}
