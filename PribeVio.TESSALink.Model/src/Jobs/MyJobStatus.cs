/*
 * Job status with explicit numbers. Overdue is 0, so default(MyJobStatus) is Overdue rather than
 * Pending, and the JSON text equals the names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Jobs
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MyJobStatus
    {
        [EnumMember(Value = "Overdue")]
        Overdue = 0,

        [EnumMember(Value = "Started")]
        Started = 1,

        [EnumMember(Value = "Pending")]
        Pending = 2,

        [EnumMember(Value = "Completed")]
        Completed = 3
    }
}
