using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    /// <summary>
    /// Request body of an asset check-in/out.
    /// </summary>
    public interface IAssetCheckInOutInputMessage : IAssetCheckInOutMessage, IInputMessage
    {
    }
}
