/*
 * Kind of list that a list state belongs to, written by name in JSON; Asset is the zero default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.ListStates
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ListType
    {
        [EnumMember(Value = "Asset")]
        Asset,

        [EnumMember(Value = "Form")]
        Form,

        [EnumMember(Value = "Schedule")]
        Schedule
    }
}
