using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Response shape of the asset. It reads as IAsset, so the domain factory can copy from it.
    /// </summary>
    public interface IAssetOutputMessage : IAssetMessage, IOutputMessage, IAsset
    {
    }
}
