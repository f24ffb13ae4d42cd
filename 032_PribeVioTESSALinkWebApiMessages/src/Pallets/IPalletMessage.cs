using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Pallets;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    /// <summary>
    /// Fields of the pallet message, shared by its input and output forms.
    /// </summary>
    public interface IPalletMessage : IMessage
    {
        DateTime? CompletedDate { get; set; }
        PalletItem[] Items { get; set; }
        int? Level { get; set; }
        int Number { get; set; }
        Attachment Signature { get; set; }
        DateTime? StartedOn { get; set; }
        PalletStatusType Status { get; set; }
        string TenantId { get; set; }
        IdNameValueObject User { get; set; }
        string WorkOrderId { get; set; }
        string WorkOrderNumber { get; set; }
    }
}
