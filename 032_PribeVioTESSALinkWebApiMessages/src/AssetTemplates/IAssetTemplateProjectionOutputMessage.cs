using PribeVio.Ignite.Messages;
using System;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Response shape of the asset template projection.
    /// </summary>
    public interface IAssetTemplateProjectionOutputMessage : IAssetTemplateProjectionMessage, IOutputMessage
    {
        bool HasAttachments { get; set; }
        bool HasDiagram { get; set; }
        bool HasImage { get; set; }
        bool IsGlobal { get; set; }
        new string TagNames { get; }
        string TenantId { get; set; }
        string TenantName { get; set; }
    }
}
