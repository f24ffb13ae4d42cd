using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.ListStates
{
    /// <summary>
    /// One saved search condition of a list: the same fields as a search criteria item (property,
    /// operation, values and how it joins the previous one), kept so the search can be run again.
    /// </summary>
    public class ListStateSearchCriteriaItem : ValueObject
    {
        private SearchCriteriaCondition _condition;
        [JsonProperty("condition")]
        public SearchCriteriaCondition Condition { get => _condition; set => SetProperty(ref _condition, value); }

        private SearchCriteriaOperation _operation;
        [JsonProperty("operation")]
        public SearchCriteriaOperation Operation { get => _operation; set => SetProperty(ref _operation, value); }

        private string _propertyName;
        [JsonProperty("propertyName")]
        public string PropertyName { get => _propertyName; set => SetProperty(ref _propertyName, value); }

        private object _value1;
        [JsonProperty("value1")]
        public object Value1 { get => _value1; set => SetProperty(ref _value1, value); }

        private object _value2;
        [JsonProperty("value2")]
        public object Value2 { get => _value2; set => SetProperty(ref _value2, value); }
    }
}
