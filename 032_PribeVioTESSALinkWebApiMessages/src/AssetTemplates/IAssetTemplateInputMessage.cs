using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetTemplates;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Request body of the asset template.
    /// </summary>
    public interface IAssetTemplateInputMessage : IAssetTemplateMessage, IInputMessage
    {
    }
}
