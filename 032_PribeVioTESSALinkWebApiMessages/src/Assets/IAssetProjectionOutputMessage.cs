using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Response shape of the asset projection.
    /// </summary>
    public interface IAssetProjectionOutputMessage : IAssetProjectionMessage, IOutputMessage
    {
        string CreatedBy { get; set; }
        DateTime? ModifiedDate { get; set; }
        new CustomStatus ResolvedStatus { get; }
        new string TagNames { get; }
        string TenantId { get; set; }
        string TenantName { get; set; }
        AssetProjection ToAssetProjection();
    }
}
