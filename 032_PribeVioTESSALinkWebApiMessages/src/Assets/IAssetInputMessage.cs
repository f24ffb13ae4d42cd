using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CustomStatuses;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Request body of the asset.
    /// </summary>
    public interface IAssetInputMessage : IAssetMessage, IInputMessage
    {
    }
}
