/*
 * Carries one asset attribute as JSON, with its value already turned into text and an optional
 * unit of measurement.
 */
using PribeVio.Ignite.Measurements;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class AssetAttribute
    {
        [JsonProperty("defaultValues")]
        public string[] DefaultValues { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("unitOfMeasurement")]
        public MeasurementUnit? UnitOfMeasurement { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
