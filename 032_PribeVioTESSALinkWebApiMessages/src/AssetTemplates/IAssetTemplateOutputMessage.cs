using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetTemplates;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Response shape of the asset template. It reads as IAssetTemplate, so the domain factory can
    /// copy from it.
    /// </summary>
    public interface IAssetTemplateOutputMessage : IAssetTemplateMessage, IOutputMessage, IAssetTemplate
    {
        bool HasAttachments { get; set; }
        bool HasDiagram { get; set; }
        bool HasImage { get; set; }
        bool IsGlobal { get; set; }
        new string TagNames { get; }
        new string TenantId { get; set; }
        string TenantName { get; set; }
        AssetTemplate ToAssetTemplate();
    }
}
