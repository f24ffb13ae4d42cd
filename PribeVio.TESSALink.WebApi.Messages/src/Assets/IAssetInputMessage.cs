using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Request body of the asset.
    /// </summary>
    public interface IAssetInputMessage : IAssetMessage, IInputMessage
    {
    }
}
