/*
 * Sharing level, written to JSON in lower case, so Protected appears as protected; Public is the
 * zero member and so the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.EcoCircles
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ShareSettings
    {
        [EnumMember(Value = "public")]
        Public,

        [EnumMember(Value = "protected")]
        Protected,
    }
}
