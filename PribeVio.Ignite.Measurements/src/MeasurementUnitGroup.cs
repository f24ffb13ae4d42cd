/*
 * Pairs a measurement group with a unit, serialized to JSON as "group" and "unit".
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Measurements
{
    public class MeasurementUnitGroup
    {
        [JsonProperty("group")]
        public MeasurementGroup Group { get; set; }
        [JsonProperty("unit")]
        public MeasurementUnit Unit { get; set; }
    }
}
