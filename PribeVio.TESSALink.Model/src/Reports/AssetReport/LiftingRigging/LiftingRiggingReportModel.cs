namespace PribeVio.TESSALink.Model.Reports.AssetReport.LiftingRigging;

using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;

/// <summary>
/// This Class Defines Report Model 
/// </summary>
public class LiftingRiggingReportModel : ValueObject
{
    [JsonProperty("assets")]
    public LiftingRiggingAssetModelDetail[] Assets { get; set; }

    [JsonProperty("custRefNumDesc")]
    public string CustRefNumDesc { get; set; }

    [JsonProperty("footerImage")]
    public string FooterImage { get; set; }

    [JsonProperty("headerImage")]
    public string HeaderImage { get; set; }

    /// <summary>
    /// Computed from Assets, true when it is null or empty; it is written to JSON but has no setter,
    /// so it cannot be read back in.
    /// </summary>
    [JsonProperty("noDataFound")]
    public bool NoDataFound => Assets == null || Assets.Length == 0;

    [JsonProperty("refNumDesc")]
    public string RefNumDesc { get; set; }

    [JsonProperty("reportDate")]
    public DateTime ReportDate { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }
}


/// <summary>
/// One titled group of field details within a lifting and rigging report.
/// </summary>
public class LiftingRiggingSectionModelDetail : ValueObject
{
    [JsonProperty("fields")]
    public LiftingRiggingFieldModelDetail[] Fields { get; set; }

    [JsonProperty("sectionHeader")]
    public string SectionHeader { get; set; }
}
