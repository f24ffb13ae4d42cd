/*
 * Holds a logic string and an array of filters, mapped to the JSON keys "logic" and "filters".
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.ListStates
{
    using Newtonsoft.Json;

    public class CompositeFilter : ValueObject
    {
        private string _logic;
        [JsonProperty("logic")]
        public string Logic { get => _logic; set => SetProperty(ref _logic, value); }

        /// <summary>
        /// Typed as object[], so entries are not bound to any one filter class.
        /// </summary>
        private object[] _filters;
        [JsonProperty("filters")]
        public object[] Filters { get => _filters; set => SetProperty(ref _filters, value); }
    }

}
