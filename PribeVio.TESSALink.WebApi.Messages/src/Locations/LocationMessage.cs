/*
 * Holds location fields shared by the input and output forms: coordinates, name, notes, order,
 * parent and tenant. Name and TenantId are Required, and Name may have at most 100 characters. The
 * parent arrives as ParentLocationId, while ParentLocation is kept out of JSON.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Locations
{
    public class LocationMessage<T> : Message<T>, ILocationMessage
    {
        /// <summary>
        /// Nullable with an inclusive range: null passes, 90 passes, 90.5 fails. Longitude below
        /// follows the same rule with ±180.
        /// </summary>
        [Range(-90d, 90d)]
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [Range(-180d, 180d)]
        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("order")]
        public int? Order { get; set; }

        /// <summary>
        /// Not serialized; LocationOutputMessage hides it with a serialized "parentLocation".
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject ParentLocation { get; set; }

        [JsonProperty("parentLocationId")]
        public string ParentLocationId { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
