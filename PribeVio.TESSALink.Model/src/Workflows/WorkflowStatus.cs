using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Workflows
{
    /// <summary>
    /// The status of a workflow. It is In Progress while forms remain; when its last form is done
    /// it takes that form's outcome. The JSON texts are those of FormStatus, so a workflow reads
    /// like the form that ended it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WorkflowStatus
    {
        /// <summary>
        /// First member, so it is the default value: a new workflow is in progress.
        /// </summary>
        [EnumMember(Value = "In Progress")]
        InProgress,

        [EnumMember(Value = "Completed")]
        Completed,

        [EnumMember(Value = "Pass")]
        Pass,

        [EnumMember(Value = "Fail")]
        Fail,

        [EnumMember(Value = "Blackout")]
        Blackout
    }
}
