using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.ListStates
{
    /// <summary>
    /// A grouping of a saved list grid: the field grouped on, the direction ("asc" or "desc") and
    /// the aggregates shown per group.
    /// </summary>
    public class ListGroup : ValueObject
    {
        private AggregateDescriptor[] _aggregates;
        [JsonProperty("aggregates")]
        public AggregateDescriptor[] Aggregates { get => _aggregates; set => SetProperty(ref _aggregates, value); }

        private string _dir;
        [JsonProperty("dir")]
        public string Dir { get => _dir; set => SetProperty(ref _dir, value); }

        private string _field;
        [JsonProperty("field")]
        public string Field { get => _field; set => SetProperty(ref _field, value); }
    }
}
