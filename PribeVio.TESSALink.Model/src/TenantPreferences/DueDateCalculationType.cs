using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.TenantPreferences
{
    /// <summary>
    /// How a tenant's schedules work out the next due date after an inspection.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DueDateCalculationType
    {
        /// <summary>
        /// The next due date counts one interval on from the last completion.
        /// </summary>
        [EnumMember(Value = "Complete To Complete")]
        CompleteToComplete,

        /// <summary>
        /// The next due date counts on from the schedule's start date in whole intervals, keeping
        /// the original rhythm whatever the completion date.
        /// </summary>
        [EnumMember(Value = "Add Months To Morning")]
        AddMonthsToMorning,

        /// <summary>
        /// Counts like AddMonthsToMorning; a schedule whose due date has passed is past due.
        /// </summary>
        [EnumMember(Value = "Dynamic Calculation")]
        DynamicCalculation,

        /// <summary>
        /// A schedule without a frequency counts as on target.
        /// </summary>
        [EnumMember(Value = "No Frequency")]
        NoFrequency
    }
}
