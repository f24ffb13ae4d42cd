using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Request body of the asset template.
    /// </summary>
    public interface IAssetTemplateInputMessage : IAssetTemplateMessage, IInputMessage
    {
    }
}
