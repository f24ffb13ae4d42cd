/*
 * Value type of an attribute. StringEnumConverter writes each member as its EnumMember text, so
 * Boolean appears as Boolean in JSON, and Date, the zero member, is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Attributes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AttributeDataType
    {
        [EnumMember(Value = "Date")]
        Date,

        [EnumMember(Value = "DateTime")]
        DateTime,

        [EnumMember(Value = "DropDown")]
        DropDown,

        [EnumMember(Value = "Number")]
        Number,

        [EnumMember(Value = "Text")]
        Text,

        [EnumMember(Value = "Boolean")]
        Boolean,
    }
}
