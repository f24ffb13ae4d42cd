using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Reorders;

namespace PribeVio.TESSALink.WebApi.Messages.Reorder
{
    /// <summary>
    /// Fields of the reorder message, shared by its input and output forms.
    /// </summary>
    public interface IReorderMessage : IMessage
    {
        ReorderAsset Asset { get; set; }
        string AssetId { get; set; }
        IdNameValueObject Contact { get; set; }
        string ContactId { get; set; }
        bool IncludeAttributes { get; set; }
        string Notes { get; set; }
        bool OnlineMode { get; set; }
        string OrderNumber { get; set; }
        int Quantity { get; set; }
        string ReceivedByTenant { get; set; }
        int ReceivedQuantity { get; set; }
        ReorderSentReceivedType SentReceived { get; set; }
        ReorderStatusType Status { get; set; }
        string TenantId { get; set; }
    }
}
