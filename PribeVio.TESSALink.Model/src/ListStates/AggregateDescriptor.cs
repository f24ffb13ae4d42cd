/*
 * Pairs an aggregate name with a field name, read from and written to the JSON keys "aggregate"
 * and "field".
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.ListStates
{
    public class AggregateDescriptor : ValueObject
    {
        private string _aggregate;
        [JsonProperty("aggregate")]
        public string Aggregate { get => _aggregate; set => SetProperty(ref _aggregate, value); }
        private string _field;
        [JsonProperty("field")]
        public string Field { get => _field; set => SetProperty(ref _field, value); }
    }
}
