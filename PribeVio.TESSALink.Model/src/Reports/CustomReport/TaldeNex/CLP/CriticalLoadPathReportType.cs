/*
 * Names the thirteen critical-load-path report kinds as an enum, each with a camelCase EnumMember
 * Value such as "crownBlock". Unlike the other enums here it carries no JsonConverter attribute,
 * so Newtonsoft.Json without a StringEnumConverter writes the underlying number, while
 * DataContract serialization uses the EnumMember text.
 */
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP
{
    public enum CriticalLoadPathReportType
    {
        /// <summary>
        /// Numbers follow declaration order, CrownBlockReport = 0 through WallThicknessSurveyReport
        /// = 12, so inserting a member shifts every later number stored as an integer.
        /// </summary>
        [EnumMember(Value = "crownBlock")]
        CrownBlockReport,
        [EnumMember(Value = "slips")]
        SlipsReport,
        [EnumMember(Value = "elevators")]
        ElevatorsReport,
        [EnumMember(Value = "travelingBlockMain")]
        TravelingBlockMainReport,
        [EnumMember(Value = "travelingBlockAuxiliary")]
        TravelingBlockAuxiliaryReport,
        [EnumMember(Value = "topDrive")]
        TopDriveReport,
        [EnumMember(Value = "rotaryTable")]
        RotaryTableReport,
        [EnumMember(Value = "deadlineAnchorMain")]
        DeadlineAnchorMainReport,
        [EnumMember(Value = "deadlineAnchorAuxiliary")]
        DeadlineAnchorAuxiliaryReport,
        [EnumMember(Value = "powerRotatingHookAdapters")]
        PowerRotatingHookAdaptersReport,
        [EnumMember(Value = "criticalLoadPath")]
        CriticalLoadPathReport,
        [EnumMember(Value = "magneticParticleInspection")]
        MagneticParticleInspetionReport,
        [EnumMember(Value = "wallThicknessSurvey")]
        WallThicknessSurveyReport
    }
}
