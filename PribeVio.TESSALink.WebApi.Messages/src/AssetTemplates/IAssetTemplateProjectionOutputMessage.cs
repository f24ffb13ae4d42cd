using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Response shape of the asset template projection.
    /// </summary>
    public interface IAssetTemplateProjectionOutputMessage : IAssetTemplateProjectionMessage, IOutputMessage
    {
    }
}
