/*
 * Holds the input parameters for an administrative report on top of ReportInputParameter: a start
 * and end date, a reference date, a schedule name and tenant ids. SourceFile is kept out of JSON.
 * TenantBillingModelDetail is a separate per-tenant value object of usage counts, storage and
 * compute totals, and averages per transaction.
 */
namespace PribeVio.TESSALink.Model.Reports.Administrative;

using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using Newtonsoft.Json;

/// <summary>
/// This Class Defines Input Parameters for Administrative Report
/// </summary>
public sealed class AdministrativeReportInputParameters : ReportInputParameter, IAdministrativeReportInputParameter
{
    /// <summary>
    /// No rule here ties EndDate to StartDate, so a reversed range is accepted as given.
    /// </summary>
    [JsonProperty("endDate")]
    public DateTime EndDate { get; set; }

    /// <summary>
    /// The JSON key is "year", but the whole DateTime is written and read, not only its year part.
    /// </summary>
    [JsonProperty("year")]
    public DateTime RefDate { get; set; }

    [JsonProperty("scheduleName")]
    public string ScheduleName { get; set; }

    /// <summary>
    /// JsonIgnore keeps this out of JSON in both directions, so it is lost when the parameters are
    /// written out and read back. Being typed object, it accepts any value.
    /// </summary>
    [JsonIgnore]
    public object SourceFile { get; set; }

    [JsonProperty("startDate")]
    public DateTime StartDate { get; set; }

    [JsonProperty("tenantIds")]
    public string[] TenantIds { get; set; }
}



public class TenantBillingModelDetail : ValueObject
{
    /// <summary>
    /// The averages are stored as given; nothing here derives them from the totals in this class.
    /// </summary>
    [JsonProperty("avgComputetimePerTransaction")]
    public double AvgComputetimePerTransaction { get; set; }

    [JsonProperty("avgRequestedPerTransaction")]
    public double AvgRequestedPerTransaction { get; set; }

    [JsonProperty("avgRespondedPerTransaction")]
    public double AvgRespondedPerTransaction { get; set; }

    [JsonProperty("clients")]
    public int Clients { get; set; }

    [JsonProperty("clientUsers")]
    public int ClientUsers { get; set; }

    [JsonProperty("customers")]
    public int Customers { get; set; }

    /// <summary>
    /// This key is "tenantID", while other models use "tenantId". Newtonsoft writes it exactly as
    /// spelled.
    /// </summary>
    [JsonProperty("tenantID")]
    public string TenantID { get; set; }

    [JsonProperty("tenantName")]
    public string TenantName { get; set; }

    [JsonProperty("tenantUsers")]
    public int TenantUsers { get; set; }

    [JsonProperty("totalAMLic")]
    public int TotalAMLic { get; set; }

    [JsonProperty("totalAssetsCreated")]
    public int TotalAssetsCreated { get; set; }

    [JsonProperty("totalBlobStorage")]
    public double TotalBlobStorage { get; set; }

    [JsonProperty("totalComputeTime")]
    public double TotalComputeTime { get; set; }

    [JsonProperty("totalDiskStorage")]
    public double TotalDiskStorage { get; set; }

    [JsonProperty("totalFlic")]
    public int TotalFlic { get; set; }

    [JsonProperty("totalFormsCompleted")]
    public int TotalFormsCompleted { get; set; }

    [JsonProperty("totalFormsFailed")]
    public int TotalFormsFailed { get; set; }

    [JsonProperty("totalFormsInProgress")]
    public int TotalFormsInProgress { get; set; }

    [JsonProperty("totalFormsPassed")]
    public int TotalFormsPassed { get; set; }

    /// <summary>
    /// The byte totals are long, while counts such as TotalTransactions are int and cap at
    /// 2,147,483,647.
    /// </summary>
    [JsonProperty("totalRequestedBytes")]
    public long TotalRequestedBytes { get; set; }

    [JsonProperty("totalRespondedBytes")]
    public long TotalRespondedBytes { get; set; }

    [JsonProperty("totalTBLic")]
    public int TotalTBLic { get; set; }

    [JsonProperty("totalTBNodes")]
    public int TotalTBNodes { get; set; }

    [JsonProperty("totalTransactions")]
    public int TotalTransactions { get; set; }

    [JsonProperty("totalUniqueAssetInteractions")]
    public int TotalUniqueAssetInteractions { get; set; }
}
