using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Fields of the asset template message, shared by its input and output forms.
    /// </summary>
    public interface IAssetTemplateMessage : IMessage
    {
    }
}
