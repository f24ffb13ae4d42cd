/*
 * Urgency of a certificate check flag, written to JSON in lower case, so High appears as high; Low
 * is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.CertCheck
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UrgencyTypes
    {
        [EnumMember(Value = "low")]
        Low,

        [EnumMember(Value = "medium")]
        Medium,

        [EnumMember(Value = "high")]
        High
    }
}
