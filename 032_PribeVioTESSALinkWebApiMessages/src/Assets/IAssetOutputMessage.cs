using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Response shape of the asset. It reads as IAsset, so the domain factory can copy from it.
    /// </summary>
    public interface IAssetOutputMessage : IAssetMessage, IOutputMessage, IAsset
    {
        string CreatedBy { get; set; }
        DateTime? ModifiedDate { get; set; }
        new string TagNames { get; }
        new string TenantId { get; set; }
        string TenantName { get; set; }
        Asset ToAsset();
    }
}
