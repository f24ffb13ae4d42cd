/*
 * Shapes the data for a TaldeNex Critical Load Path report. The root holds one nullable
 * CriticalLoadPathReportModelForm array per equipment group, such as CrownBlock or TopDrive. Each
 * form nests sections, and each section nests measurements stored as name/value pairs. The root
 * also reuses the diagram, inspector and form types from the wall thickness survey and magnetic
 * particle inspection reports, and the ShowMagneticParticle and ShowWallThickness flags travel
 * alongside them.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection;
using PribeVio.TESSALink.Model.Reports.Safety.WallThicknessSurvey;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;

/// <summary>
/// Represents a report model for a Critical Load Path Report.
/// </summary>
public class CriticalLoadPathReportModel : ValueObject
{
    [JsonProperty("attachDiagram")]
    public WallThicknessSurveyReportModelDiagram? AttachDiagram { get; set; }

    [JsonProperty("comments")]
    public string? Comments { get; set; }

    [JsonProperty("coverImage")]
    public string CoverImage { get; set; } = default!;

    /// <summary>
    /// Each group array stays null unless it is assigned, and Newtonsoft.Json then writes it as
    /// JSON null rather than as an empty array.
    /// </summary>
    [JsonProperty("crownBlock")]
    public CriticalLoadPathReportModelForm[]? CrownBlock { get; set; }

    [JsonProperty("deadlineAnchorAuxiliary")]
    public CriticalLoadPathReportModelForm[]? DeadlineAnchorAuxiliary { get; set; }

    [JsonProperty("deadlineAnchorMain")]
    public CriticalLoadPathReportModelForm[]? DeadlineAnchorMain { get; set; }

    [JsonProperty("elevators")]
    public CriticalLoadPathReportModelForm[]? Elevators { get; set; }

    /// <summary>
    /// The attribute maps the C# name Inspector to the JSON key "inspection".
    /// </summary>
    [JsonProperty("inspection")]
    public WallThicknessSurveyReportModelInspector? Inspector { get; set; }

    [JsonProperty("location")]
    public string? Location { get; set; }

    [JsonProperty("multipleOwner")]
    public bool MultipleOwner { get; set; }

    /// <summary>
    /// Unlike the other report models here, NoDataFound is a settable property and is not derived
    /// from the arrays. It stays false unless the caller sets it.
    /// </summary>
    [JsonProperty("noDataFound")]
    public bool NoDataFound { get; set; }

    [JsonProperty("powerRotatingHookAdapters")]
    public CriticalLoadPathReportModelForm[]? PowerRotatingHookAdapters { get; set; }

    [JsonProperty("rotaryTable")]
    public CriticalLoadPathReportModelForm[]? RotaryTable { get; set; }

    [JsonProperty("showMagneticParticle")]
    public bool ShowMagneticParticle { get; set; }

    [JsonProperty("showPageNumber")]
    public bool ShowPageNumber { get; set; }

    [JsonProperty("showTotalPages")]
    public bool ShowTotalPages { get; set; }

    [JsonProperty("showWallThickness")]
    public bool ShowWallThickness { get; set; }

    [JsonProperty("slips")]
    public CriticalLoadPathReportModelForm[]? Slips { get; set; }

    [JsonProperty("topDrive")]
    public CriticalLoadPathReportModelForm[]? TopDrive { get; set; }

    [JsonProperty("travelingBlockAuxiliary")]
    public CriticalLoadPathReportModelForm[]? TravelingBlockAuxiliary { get; set; }

    [JsonProperty("travelingBlockMainSide")]
    public CriticalLoadPathReportModelForm[]? TravelingBlockMainSide { get; set; }

    /// <summary>
    /// These two members are public fields, not properties. They start as empty arrays, so they are
    /// null only if a caller assigns null, and Newtonsoft.Json serializes public fields, so both
    /// reach the JSON.
    /// </summary>
    [JsonProperty("magneticParticleInspectionReportModelForm")]
    public MagneticParticleInspectionReportModelForm[] MagneticParticleInspectionReportModelForm = Array.Empty<MagneticParticleInspectionReportModelForm>();

    [JsonProperty("wallThicknessSurveyReportModelForm")]
    public WallThicknessSurveyReportModelForm[] WallThicknessSurveyReportModelForm = Array.Empty<WallThicknessSurveyReportModelForm>();

}

/// <summary>
/// Represents a form in a Critical Load Path Report.
/// </summary>
public class CriticalLoadPathReportModelForm : ValueObject
{
    /// <summary>
    /// The property CriticalLoadPathSection is written under the longer key
    /// "criticalLoadPathReportModelSection", so code that reads the JSON must use that key.
    /// </summary>
    [JsonProperty("criticalLoadPathReportModelSection")]
    public CriticalLoadPathReportModelSection[] CriticalLoadPathSection { get; set; } = default!;

    [JsonProperty("serialNumber")]
    public string SerialNumber { get; set; } = default!;
}

/// <summary>
/// Represents a section in a Critical Load Path Report.
/// </summary>
public class CriticalLoadPathReportModelSection : ValueObject
{
    [JsonProperty("criticalLoadPathReportModelMeasurement")]
    public CriticalLoadPathReportModelMeasurement[] CriticalLoadPathMeasurement { get; set; } = default!;

    [JsonProperty("description")]
    public string Description { get; set; } = default!;

    [JsonProperty("imageSection")]
    public string ImageSection { get; set; } = default!;

    [JsonProperty("notes")]
    public string? Notes { get; set; }

    [JsonProperty("sectionModel")]
    public string SectionModel { get; set; } = default!;

    [JsonProperty("sectionName")]
    public string SectionName { get; set; } = default!;
}

/// <summary>
/// Represents a measurement in a Critical Load Path Report.
/// </summary>
public class CriticalLoadPathReportModelMeasurement : ValueObject
{
    /// <summary>
    /// Each measurement keeps its field name and value as strings, along with an IsPassFail flag
    /// that starts as false.
    /// </summary>
    [JsonProperty("fieldName")]
    public string FieldName { get; set; } = default!;

    [JsonProperty("fieldValue")]
    public string FieldValue { get; set; } = default!;

    [JsonProperty("isPassFail")]
    public bool IsPassFail { get; set; }
}
