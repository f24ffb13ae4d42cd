/*
 * Describes one row of asset check-in and check-out history as JSON: the asset and serial numbers,
 * a date string, location, owner, the operation, and two person fields.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReports.AssetCheckInOutHistory;

/// <summary>
/// This Class Defines Report Model 
/// </summary>
public class AssetCheckInOutHistoryDataModel
{
    [JsonProperty("assetNumber")]
    public string AssetNumber { get; set; }
    
    /// <summary>
    /// The property name is lower case, but JsonProperty fixes the JSON key as "checkedBy" either
    /// way.
    /// </summary>
    [JsonProperty("checkedBy")]
    public string checkedBy { get; set; }

    [JsonProperty("date")]
    public string Date { get; set; }

    [JsonProperty("location")]
    public string Location { get; set; }

    [JsonProperty("operation")]
    public string Operation { get; set; }

    [JsonProperty("owner")]
    public string Owner { get; set; }

    [JsonProperty("performedBy")]
    public string PerformedBy { get; set; }

    [JsonProperty("serialNumber")]
    public string SerialNumber { get; set; }

}
