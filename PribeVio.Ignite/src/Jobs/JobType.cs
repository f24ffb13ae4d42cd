/*
 * Lists job kinds; with StringEnumConverter Json.NET reads and writes the EnumMember text, so
 * LongRunningOperation appears as "Long-Running Operation" and MassAction as "Mass Action".
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Jobs
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobType
    {
        [EnumMember(Value = "Long-Running Operation")]
        LongRunningOperation,
        [EnumMember(Value = "Mass Action")]
        MassAction,
        [EnumMember(Value = "Other")]
        Other,
        [EnumMember(Value = "Report")]
        Report
    }
}
