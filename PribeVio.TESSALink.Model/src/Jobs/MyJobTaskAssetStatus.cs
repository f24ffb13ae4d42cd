/*
 * State of an asset within a job task, with seven members whose JSON text equals their names; None
 * is the zero default. IMyJobTaskAsset holds these in an array, so one asset can carry several.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Jobs
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MyJobTaskAssetStatus
    {
        [EnumMember(Value = "None")]
        None,

        [EnumMember(Value = "Created")]
        Created,

        [EnumMember(Value = "Scrapped")]
        Scrapped,

        [EnumMember(Value = "Inspected")]
        Inspected,

        [EnumMember(Value = "Failed")]
        Failed,

        [EnumMember(Value = "UTI")]
        UTI,

        [EnumMember(Value = "Reordered")]
        Reordered
    }
}
