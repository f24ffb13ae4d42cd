/*
 * Describes a reorder record with its asset, contact, quantities, notes, direction and status, and
 * defines the two enums that Newtonsoft.Json writes as their EnumMember text.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Reorders
{
    public interface IReorder : IAggregateRoot
    {
        /// <summary>
        /// Asset and AssetId, like Contact and ContactId, expose the same link twice; nothing in
        /// this interface keeps each pair in agreement.
        /// </summary>
        ReorderAsset Asset { get; }
        string AssetId { get; }
        IdNameValueObject Contact { get; }
        string ContactId { get; }
        bool IncludeAttributes { get; }
        string Notes { get; }
        bool OnlineMode { get; }
        string OrderNumber { get; }
        int Quantity { get; }
        string ReceivedByTenant { get; }
        int ReceivedQuantity { get; }
        ReorderSentReceivedType SentReceived { get; }
        ReorderStatusType Status { get; }

    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReorderSentReceivedType
    {
        /// <summary>
        /// Sent is member 0, so default(ReorderSentReceivedType) reads as Sent.
        /// </summary>
        [EnumMember(Value = "Sent")]
        Sent,
        [EnumMember(Value = "Received")]
        Received
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReorderStatusType
    {
        /// <summary>
        /// Cancelled is member 0, so an uninitialized ReorderStatusType reads as Cancelled, not
        /// Unread; the JSON text comes from EnumMember, so ShippedPartial is written as "Shipped
        /// Partial".
        /// </summary>
        [EnumMember(Value = "Cancelled")]
        Cancelled,
        [EnumMember(Value = "Read")]
        Read,
        [EnumMember(Value = "Unread")]
        Unread,
        [EnumMember(Value = "Shipped")]
        Shipped,
        [EnumMember(Value = "Shipped Partial")]
        ShippedPartial,
        [EnumMember(Value = "Received")]
        Received
    }
}
