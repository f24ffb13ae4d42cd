/*
 * Lists report file formats whose member names match their lowercase EnumMember text, so JSON
 * carries values such as "pdf" or "xlsx".
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Jobs.Reporting
{
    /// <summary>
    /// Without this converter Json.NET would write integers instead, csv as 0 and xlsx as 5.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReportOutputFormat
    {
        [EnumMember(Value = "csv")]
        csv,
        [EnumMember(Value = "docx")]
        docx,
        [EnumMember(Value = "html")]
        html,
        [EnumMember(Value = "pdf")]
        pdf,
        [EnumMember(Value = "rtf")]
        rtf,
        [EnumMember(Value = "xlsx")]
        xlsx
    }
}
