/*
 * Holds pallet fields shared by the input and output forms: items, level, number, signature,
 * status, dates, user and the work order it belongs to. Signature, TenantId, User, WorkOrderId and
 * WorkOrderNumber are Required and so must be non-null. Level and the dates are nullable and stay
 * null when absent.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Pallets;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    public abstract class PalletMessage<T> : Message<T>, IPalletMessage
    {
        [JsonProperty("completedDate")]
        public DateTime? CompletedDate { get; set; }

        [JsonProperty("items")]
        public PalletItem[] Items { get; set; }

        [JsonProperty("level")]
        public int? Level { get; set; }

        [Required]
        [JsonProperty("number")]
        public int Number { get; set; }

        /// <summary>
        /// A null signature fails validation, since Required checks reference types for null.
        /// </summary>
        [Required]
        [JsonProperty("signature")]
        public Attachment Signature { get; set; }

        [JsonProperty("startedOn")]
        public DateTime? StartedOn { get; set; }

        [Required]
        [JsonProperty("status")]
        public PalletStatusType Status { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [Required]
        [JsonProperty("user")]
        public IdNameValueObject User { get; set; }

        /// <summary>
        /// The pallet carries both the work order id and its number, and each is Required
        /// separately.
        /// </summary>
        [Required]
        [JsonProperty("workOrderId")]
        public string WorkOrderId { get; set; }

        [Required]
        [JsonProperty("workOrderNumber")]
        public string WorkOrderNumber { get; set; }
    }
}
