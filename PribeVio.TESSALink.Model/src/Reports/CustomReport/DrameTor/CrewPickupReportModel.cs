using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor;

/// <summary>
/// Represents a report model for a Crew Pickup Report.
/// </summary>
public class CrewPickupReportModel : ValueObject
{
    /// <summary>
    /// Sits in the DrameTor namespace although the file is under CrewPickupReport; callers must use
    /// the namespace.
    /// </summary>
    [JsonProperty("crewPickupReportModelForm")]
    public CrewPickupReportModelForm[]? CrewPickupReportModelForm { get; set; }

    [JsonProperty("footerImage")]
    public string? FooterImage { get; set; }

    [JsonProperty("headerImage")]
    public string? HeaderImage { get; set; }

    /// <summary>
    /// True when the form array is null or empty; read-only and recomputed on each serialization.
    /// </summary>
    [JsonProperty("noDataFound")]
    public bool NoDataFound { get { return CrewPickupReportModelForm == null || CrewPickupReportModelForm.Length == 0; } }

    [JsonProperty("showPageNumber")]
    public bool ShowPageNumber { get; set; }

    [JsonProperty("showTotalPages")]
    public bool ShowTotalPages { get; set; }

}
