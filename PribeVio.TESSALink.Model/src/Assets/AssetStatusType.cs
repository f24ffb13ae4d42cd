using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Assets
{
    /// <summary>
    /// StringEnumConverter writes each EnumMember Value below as the JSON text, not the member
    /// name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AssetStatusType
    {
        [EnumMember(Value = "Active")]
        Active,

        [EnumMember(Value = "Deactivated")]
        Deactivated,

        [EnumMember(Value = "Scrapped")]
        Scrapped,

        /// <summary>
        /// Serialized with spaces as "Out of Service". Changing this value stops previously stored
        /// text from matching.
        /// </summary>
        [EnumMember(Value = "Out of Service")]
        OutOfService,

        /// <summary>
        /// The JSON text is "UTI", the same as the member name.
        /// </summary>
        [EnumMember(Value = "UTI")]
        UTI,

        /// <summary>
        /// Ready on location but not in use, e.g. a hose of a hose string that is not running.
        /// Time in service is counted from an Active entry of the status log to the next entry
        /// with another status.
        /// </summary>
        [EnumMember(Value = "Staged")]
        Staged,
    }
}
