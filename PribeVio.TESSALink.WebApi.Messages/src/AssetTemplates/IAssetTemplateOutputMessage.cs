using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetTemplates;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Response shape of the asset template. It reads as IAssetTemplate, so the domain factory can
    /// copy from it.
    /// </summary>
    public interface IAssetTemplateOutputMessage : IAssetTemplateMessage, IOutputMessage, IAssetTemplate
    {
    }
}
