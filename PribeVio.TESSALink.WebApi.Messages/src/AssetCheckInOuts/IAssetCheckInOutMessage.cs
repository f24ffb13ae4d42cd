using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    /// <summary>
    /// Fields of the asset check-in/out message, shared by its input and output forms.
    /// </summary>
    public interface IAssetCheckInOutMessage : IMessage
    {
    }
}
