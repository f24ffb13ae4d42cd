using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetCheckInOuts;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    /// <summary>
    /// Response shape of an asset check-in/out. It reads as IAssetCheckInOut, so the domain
    /// factory can copy from it.
    /// </summary>
    public interface IAssetCheckInOutOutputMessage : IAssetCheckInOutMessage, IOutputMessage, IAssetCheckInOut
    {
    }
}
