/*
 * Describes the common header fields of a stored document, which can be read from JSON through the
 * camelCase property names or copied out of a dynamic ExpandoObject. The ExpandoObject constructor
 * checks each known key in turn and skips keys that are missing or null. It parses dates, booleans
 * and integers with TryParse, so a value that does not parse leaves the property at its default
 * instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace PribeVio.Ignite
{
    public class IgniteDocument
    {
        public IgniteDocument()
        {

        }

        /// <summary>
        /// A null object gives the same empty document as the parameterless constructor.
        /// </summary>
        public IgniteDocument(ExpandoObject expandoObject)
        {
            if (expandoObject != null)
            {
                // ExpandoObject implements IDictionary<string, object>, so its members can be
                // looked up by key; the lookup is case-sensitive, so only the exact camelCase
                // names match.
                IDictionary<string, object> obj = expandoObject;

                if (obj.ContainsKey("assetId") && obj["assetId"] != null)
                {
                    AssetId = obj["assetId"].ToString();
                }

                DateTime completedDate;

                // The value is turned into text before parsing, so this accepts either a DateTime
                // or a string value.
                if(obj.ContainsKey("completedDate") && obj["completedDate"] != null 
                    && DateTime.TryParse(obj["completedDate"].ToString(), out completedDate))
                {
                    CompletedDate = completedDate;
                }

                if (obj.ContainsKey("id") && obj["id"] != null)
                {
                    Id = obj["id"].ToString();
                }

                bool isDeleted;

                // bool.TryParse accepts "true" or "false" in any letter case, so a boolean value
                // whose ToString gives "True" also parses.
                if (obj.ContainsKey("isDeleted") && obj["isDeleted"] != null
                    && bool.TryParse(obj["isDeleted"].ToString(), out isDeleted))
                {
                    IsDeleted = isDeleted;
                }

                if (obj.ContainsKey("locationId") && obj["locationId"] != null)
                {
                    LocationId = obj["locationId"].ToString();
                }

                int majorVersion;

                // A value such as 2.5, or text that is not a whole number, fails to parse and
                // leaves MajorVersion null.
                if (obj.ContainsKey("majorVersion") && obj["majorVersion"] != null
                    && int.TryParse(obj["majorVersion"].ToString(), out majorVersion))
                {
                    MajorVersion = majorVersion;
                }

                int minorVersion;

                if (obj.ContainsKey("minorVersion") && obj["minorVersion"] != null
                    && int.TryParse(obj["minorVersion"].ToString(), out minorVersion))
                {
                    MinorVersion = minorVersion;
                }

                if (obj.ContainsKey("ownerId") && obj["ownerId"] != null)
                {
                    OwnerId = obj["ownerId"].ToString();
                }

                if (obj.ContainsKey("tenantId") && obj["tenantId"] != null)
                {
                    TenantId = obj["tenantId"].ToString();
                }

                if (obj.ContainsKey("type") && obj["type"] != null)
                {
                    Type = obj["type"].ToString();
                }
            }
        }

        [JsonProperty("assetId")]
        public string AssetId { get; set; }

        [JsonProperty("completedDate")]
        public DateTime? CompletedDate { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        [JsonProperty("majorVersion")]
        public int? MajorVersion { get; set; }

        [JsonProperty("minorVersion")]
        public int? MinorVersion { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
