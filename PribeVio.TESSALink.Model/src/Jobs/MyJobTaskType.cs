/*
 * Task kind with a single member, Asset, which is the zero default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Jobs
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MyJobTaskType
    {
        [EnumMember(Value = "Asset")]
        Asset
    }
}
