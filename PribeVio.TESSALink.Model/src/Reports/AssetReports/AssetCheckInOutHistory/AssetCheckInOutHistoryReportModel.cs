using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReports.AssetCheckInOutHistory;

/// <summary>
/// This Class Defines Report Model 
/// </summary>
public class AssetCheckInOutHistoryReportModel : ValueObject
{
    [JsonProperty("footerImage")]
    public string FooterImage { get; set; }

    [JsonProperty("headerImage")]
    public string HeaderImage { get; set; }

    [JsonProperty("historyData")]
    public AssetCheckInOutHistoryDataModel[] HistoryData { get; set; }

    /// <summary>
    /// A null or empty HistoryData marks the report as having no data.
    /// </summary>
    [JsonProperty("noDataFound")]
    public bool NoDataFound => HistoryData == null || HistoryData.Length == 0;

    [JsonProperty("reportDate")]
    public string ReportDate { get; set; }

    [JsonProperty("showPageNumber")]
    public bool ShowPageNumber { get; set; }

    [JsonProperty("showTotalPages")]
    public bool ShowTotalPages { get; set; }

    [JsonProperty("tenantName")]
    public string TenantName { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }
}
