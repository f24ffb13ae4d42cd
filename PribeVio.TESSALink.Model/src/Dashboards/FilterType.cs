/*
 * Whether a dashboard filter targets assets or forms; the JSON text equals the member name, and
 * Asset is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Dashboards
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FilterType
    {
        [EnumMember(Value = "Asset")]
        Asset,

        [EnumMember(Value = "Form")]
        Form
    }
}
