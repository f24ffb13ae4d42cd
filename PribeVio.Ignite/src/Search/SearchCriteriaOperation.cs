/*
 * Lists search comparison operators and groups operations by how many values they need.
 * StringEnumConverter writes members that have an EnumMember by its symbol or camelCase text, so
 * GreaterThanOrEqual becomes ">=" and NotIn becomes "notIn"; members without one, such as Between
 * or IsEmpty, serialize under their own names.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Search
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SearchCriteriaOperation
    {
        None,
        Between,
        [EnumMember(Value = "contains")]
        Contains,
        [EnumMember(Value = "endsWith")]
        EndsWith,
        [EnumMember(Value = "=")]
        Equal,
        [EnumMember(Value = ">")]
        GreaterThan,
        [EnumMember(Value = ">=")]
        GreaterThanOrEqual,
        [EnumMember(Value = "<")]
        LessThan,
        [EnumMember(Value = "<=")]
        LessThanOrEqual,
        [EnumMember(Value = "!=")]
        NotEqual,
        [EnumMember(Value = "startsWith")]
        StartsWith,
        [EnumMember(Value = "in")]
        In,
        IsEmpty,
        IsNotEmpty,
        [EnumMember(Value = "isNotNull")]
        IsNotNull,
        IsNotNullNorWhiteSpace,
        [EnumMember(Value = "isNull")]
        IsNull,
        IsNullOrWhiteSpace,
        [EnumMember(Value = "notIn")]
        NotIn
    }

    /// <summary>
    /// This enum has no converter attribute, so Json.NET writes it as an integer by default, for
    /// example TwoValuesRequired as 2.
    /// </summary>
    public enum SearchCriteriaOperationGroup
    {
        FirstValueRequired,
        OneValueRequired,
        TwoValuesRequired,
        NoValuesRequired
    }
}
