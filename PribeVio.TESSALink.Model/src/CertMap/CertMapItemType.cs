/*
 * Kind of item on a certificate map, serialized by its EnumMember text, which matches the member
 * name; Asset is the zero default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.CertMap
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CertMapItemType
    {
        [EnumMember(Value = "Asset")]
        Asset,

        [EnumMember(Value = "Customer")]
        Customer,

        [EnumMember(Value = "Location")]
        Location,
    }
}
