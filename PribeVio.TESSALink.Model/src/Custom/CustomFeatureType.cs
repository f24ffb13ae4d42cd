/*
 * Custom feature switch with a single member, whose JSON text contains a space where the member
 * name has none.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Custom
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CustomFeatureType
    {
        [EnumMember(Value = "Aldato Label")]
        AldatoLabel,
    }
}
