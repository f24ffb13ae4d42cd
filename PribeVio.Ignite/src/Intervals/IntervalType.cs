/*
 * Lists calendar interval units; StringEnumConverter makes Json.NET write each by its EnumMember
 * text, so Week serializes as "Week" instead of its ordinal 1.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Intervals
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IntervalType
    {
        [EnumMember(Value = "Day")]
        Day,
        [EnumMember(Value = "Week")]
        Week,
        [EnumMember(Value = "Month")]
        Month,
        [EnumMember(Value = "Year")]
        Year
    }
}
