/*
 * Describes an activity report as a three-level JSON tree. The top model carries a date string, a
 * tenant id and an array of tenant entries. Each entry adds parent tenant details, status,
 * category, MRR and a customer total, and it holds an array of per-month figures. Each month entry
 * holds counts and deltas for assets, forms and workflows.
 */
namespace PribeVio.TESSALink.Model.Reports.Administrative.ActivityReport;

using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;

public class ActivityReportEntityModel : ValueObject
{
    [JsonProperty("activityMonths")]
    public ActivityReportMonthModel[] ActivityMonths { get; set; }

    [JsonProperty("category")]
    public string Category { get; set; }

    /// <summary>
    /// This key is upper case, unlike the camelCase keys elsewhere. Newtonsoft writes it exactly as
    /// "MRR" but matches it without regard to case on read.
    /// </summary>
    [JsonProperty("MRR")]
    public double MRR { get; set; }

    [JsonProperty("parentTenantId")]
    public string ParentTenantId { get; set; }

    [JsonProperty("parentTenantName")]
    public string ParentTenantName { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("tenantId")]
    public string TenantId { get; set; }

    [JsonProperty("tenantName")]
    public string TenantName { get; set; }

    [JsonProperty("totalCustomers")]
    public int TotalCustomers { get; set; }
}

public class ActivityReportModel : ValueObject
{
    [JsonProperty("activityEntitites")]
    public ActivityReportEntityModel[] ActivityEntitites { get; set; }

    /// <summary>
    /// The date is kept as a plain string, so no date format is enforced here.
    /// </summary>
    [JsonProperty("date")]
    public string Date { get; set; }

    [JsonProperty("tenantId")]
    public string TenantId { get; set; }
}

/// <summary>
/// Unlike the other two classes, this one does not derive from ValueObject.
/// </summary>
public class ActivityReportMonthModel
{
    [JsonProperty("assetsDelta")]
    public int AssetsDelta { get; set; }

    [JsonProperty("formsAverage")]
    public double FormsAverage { get; set; }

    [JsonProperty("formsDelta")]
    public int FormsDelta { get; set; }

    /// <summary>
    /// Month is a plain int, and nothing here checks its range.
    /// </summary>
    [JsonProperty("month")]
    public int Month { get; set; }

    [JsonProperty("totalAssets")]
    public int TotalAssets { get; set; }

    [JsonProperty("totalAssetsActive")]
    public int TotalAssetsActive { get; set; }

    [JsonProperty("totalAssetsOther")]
    public int TotalAssetsOther { get; set; }

    [JsonProperty("totalAssetsOverdue")]
    public int TotalAssetsOverdue { get; set; }

    [JsonProperty("totalAssetsScrapped")]
    public int TotalAssetsScrapped { get; set; }

    [JsonProperty("totalAssetsWithNoSchedules")]
    public int TotalAssetsWithNoSchedules { get; set; }

    [JsonProperty("totalForms")]
    public int TotalForms { get; set; }

    [JsonProperty("totalWorkflows")]
    public int TotalWorkflows { get; set; }
}
