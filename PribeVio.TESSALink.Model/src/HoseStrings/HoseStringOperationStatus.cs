/*
 * Operation state of a hose string; Started is the zero member and the default, and the JSON text
 * equals the names.
 */
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.HoseStrings
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HoseStringOperationStatus
    {
        [EnumMember(Value = "Started")]
        Started,

        [EnumMember(Value = "Stopped")]
        Stopped
    }
}
