using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    /// <summary>
    /// Fields of the asset check-in/out message, shared by its input and output forms.
    /// </summary>
    public interface IAssetCheckInOutMessage : IMessage
    {
        string AssetId { get; set; }
        IdNameValueObject CheckedBy { get; set; }
        DateTime OperationDate { get; set; }
        AssetCheckOperationType OperationType { get; set; }
        IdNameValueObject PerformedBy { get; set; }
        string TenantId { get; set; }
    }
}
