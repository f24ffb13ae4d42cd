/*
 * Defines a test entity, its nested owner value and its status enum, with each property mapped to
 * a camel-case JSON key so stored documents use those keys; each status member carries an
 * EnumMember text value.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Repositories.CouchbaseLite.Tests
{
    public enum WidgetStatus
    {
        [EnumMember(Value = "inService")]
        InService,

        [EnumMember(Value = "retired")]
        Retired
    }

    /// <summary>
    /// Appears on Widget both as a single nested object (Owner) and as an array (Holders).
    /// </summary>
    public class WidgetOwner : ValueObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// A small entity stored through the Couchbase Lite repository in these tests.
    /// </summary>
    public class Widget : DomainEntity
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a stored widget may have no order at all.
        /// </summary>
        [JsonProperty("order")]
        public int? Order { get; set; }

        [JsonProperty("status")]
        public WidgetStatus Status { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// Nullable, so a widget may have no due date.
        /// </summary>
        [JsonProperty("dueDate")]
        public DateTime? DueDate { get; set; }

        [JsonProperty("owner")]
        public WidgetOwner Owner { get; set; }

        [JsonProperty("holders")]
        public WidgetOwner[] Holders { get; set; }
    }
}
