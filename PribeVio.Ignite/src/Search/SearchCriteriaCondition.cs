/*
 * Lists how criteria combine; StringEnumConverter makes JSON use the lowercase EnumMember text
 * "and" and "or".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Search
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SearchCriteriaCondition
    {
        [EnumMember(Value = "and")]
        And,
        [EnumMember(Value = "or")]
        Or
    }
}
