/*
 * Describes a pallet record and its two-state status, which Newtonsoft.Json writes as the text "In
 * Progress" or "Completed" through StringEnumConverter.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Pallets
{
    public interface IPallet : IAggregateRoot
    {
        /// <summary>
        /// Only CompletedDate, Level and StartedOn have setters here; every other member can change
        /// only through the implementing type.
        /// </summary>
        DateTime? CompletedDate { get; set; }
        PalletItem[] Items { get; }
        int? Level { get; set; }
        int Number { get; }
        Attachment Signature { get; }
        DateTime? StartedOn { get; set; }
        PalletStatusType Status { get; }
        IdNameValueObject User { get; }
        string WorkOrderId { get; }
        string WorkOrderNumber { get; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum PalletStatusType
    {
        /// <summary>
        /// InProgress is member 0, so default(PalletStatusType) reads as InProgress.
        /// </summary>
        [EnumMember(Value = "In Progress")]
        InProgress,
        [EnumMember(Value = "Completed")]
        Completed
    }
}
