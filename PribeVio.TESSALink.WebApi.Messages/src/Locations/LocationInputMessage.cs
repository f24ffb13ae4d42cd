/*
 * Input form of a location; it redeclares ParentLocationId under the same JSON name, hiding the
 * inherited property.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Locations
{
    public class LocationInputMessage : LocationMessage<LocationInputMessage>, ILocationInputMessage
    {
        [JsonProperty("parentLocationId")]
        public string ParentLocationId { get; set; }
    }
}
