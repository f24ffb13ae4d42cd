using PribeVio.Ignite;
using Newtonsoft.Json;
namespace PribeVio.TESSALink.Model.ListStates
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Everything needed to query one page of records, sent as JSON under the lowercase keys given
    /// below.
    /// </summary>
    public class ListGridState : ValueObject
    {
        private CompositeFilter _filter;
        [JsonProperty("filter")]
        public CompositeFilter Filter { get => _filter; set => SetProperty(ref _filter, value); }
        
        private ListGroup[] _group;
        [JsonProperty("group")]
        public ListGroup[] Group { get => _group; set => SetProperty(ref _group, value); }
        
        /// <summary>
        /// Paging example: with Skip 20 and Take 10, records 21 to 30 come back; Skip 0 starts at
        /// the first.
        /// </summary>
        private int _skip;
        /// <summary>
        /// Indicates the amount of data records to skip, before returning the rest of the records.
        /// </summary>
        [Required]
        [JsonProperty("skip")]
        public int Skip { get => _skip; set => SetProperty(ref _skip, value); }
        
        private int _take;
        /// <summary>
        /// The maximum amount of records to return, from the query
        /// </summary>

        [Required]
        [JsonProperty("take")]
        public int Take { get => _take; set => SetProperty(ref _take, value); }

        private ListSort[] _sort;
        [JsonProperty("sort")]
        public ListSort[] Sort { get => _sort; set => SetProperty(ref _sort, value); }
    }
}
