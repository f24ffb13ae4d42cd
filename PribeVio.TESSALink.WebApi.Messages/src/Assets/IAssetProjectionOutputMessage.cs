using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Response shape of the asset projection.
    /// </summary>
    public interface IAssetProjectionOutputMessage : IAssetProjectionMessage, IOutputMessage
    {
    }
}
