/*
 * Status of a document revision, one of five states; the JSON text equals each member name, and
 * Draft, the zero member, is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Documents
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DocumentRevisionStatusType
    {
        [EnumMember(Value = "Draft")]
        Draft,

        [EnumMember(Value = "Submitted")]
        Submitted,

        [EnumMember(Value = "Approved")]
        Approved,

        [EnumMember(Value = "Rejected")]
        Rejected,

        [EnumMember(Value = "Published")]
        Published
    }
}
