/*
 * Lists job states; StringEnumConverter serializes each by its EnumMember text, so Failed is
 * written as "Failed" rather than its ordinal 2.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Jobs
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobStatus
    {
        [EnumMember(Value = "Running")]
        Running,
        [EnumMember(Value = "Completed")]
        Completed,
        [EnumMember(Value = "Failed")]
        Failed
    }
}
