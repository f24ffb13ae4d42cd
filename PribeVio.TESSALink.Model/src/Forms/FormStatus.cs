/*
 * Status of a form, serialized by its EnumMember text, so InProgress appears as In Progress;
 * InProgress is the zero member and so the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Forms
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormStatus
    {
        [EnumMember(Value = "In Progress")]
        InProgress,

        [EnumMember(Value = "Completed")]
        Completed,

        [EnumMember(Value = "Pass")]
        Pass,

        [EnumMember(Value = "Fail")]
        Fail,

        [EnumMember(Value = "Blackout")]
        Blackout
    }
}
