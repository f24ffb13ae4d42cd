/*
 * StringEnumConverter makes Json.NET write and read these values as strings, using each EnumMember
 * value, which here matches the member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.ViewModels.Assets
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TemplateType
    {
        [EnumMember (Value = "Workflow")] Workflow,
        [EnumMember(Value = "Form")] Form,
        [EnumMember(Value = "Testbench")] Testbench
    }
}
