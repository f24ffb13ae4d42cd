using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.UserPreferences
{
    /// <summary>
    /// Size of photos taken in the app. Default keeps the camera's full size.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PhotoResolution
    {
        [EnumMember(Value = "Default")]
        Default,
        [EnumMember(Value = "Small")]
        Small,
        [EnumMember(Value = "Low")]
        Low,
        [EnumMember(Value = "Medium")]
        Medium,
        [EnumMember(Value = "Large")]
        Large
    }
}
