using Newtonsoft.Json;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Model.CertMap
{
    /// <summary>
    /// A node of the owner and location tree offered as a cert map filter: an owner (Type
    /// "owner") with its locations, or a location (Type "location") with its sub-locations.
    /// </summary>
    public class OwnerLocationNode
    {
        [JsonProperty("children")]
        public List<OwnerLocationNode> Children { get; set; } = new List<OwnerLocationNode>();

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
