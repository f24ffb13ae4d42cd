/*
 * Task progress as Pending, Started or Completed, written by name; Pending is the zero default,
 * and unlike MyJobStatus there is no Overdue member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Jobs
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MyJobTaskStatus
    {
        [EnumMember(Value = "Pending")]
        Pending,

        [EnumMember(Value = "Started")]
        Started,

        [EnumMember(Value = "Completed")]
        Completed
    }
}
