/*
 * Output form of a location that adds id, parent reference and tenant name, and converts itself to
 * a Location model.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Locations;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Locations
{
    public class LocationOutputMessage : LocationMessage<LocationOutputMessage>, ILocationOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("parentLocation")]
        public IdNameValueObject ParentLocation { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// Builds the model with CreateNew from the tenant id and this message, then sets id, the
        /// hiding ParentLocation and the tenant name.
        /// </summary>
        public Location ToLocation()
        {
            Location location = Location.CreateNew(TenantId, this);
            location.Id = Id;
            location.ParentLocation = ParentLocation;
            location.SetTenantName(TenantName);
            return location;
        }
    }
}
