/*
 * Describes a report of duplicated asset numbers. It holds an array of catalog entries, each with
 * ids and display values for asset, location and owner. It also carries header and footer images,
 * a date, the performer and page numbering flags. NoDataFound is derived from the array.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReports.DuplicateAsset;

/// <summary>
/// This Class Defines Report Model 
/// </summary>
public class DuplicatedAssetNumberModel : ValueObject, IAssetReportModel
{
    [JsonProperty("date")]
    public string Date { get; set; }

    /// <summary>
    /// The JSON key "duplicateAssetModelList" differs from the property name, so JSON must use the
    /// key.
    /// </summary>
    [JsonProperty("duplicateAssetModelList")]
    public DuplicatedAssetNumberModelCatalog[] DuplicatedAssetNumberModelCatalog { get; set; }

    [JsonProperty("footerImage")]
    public string FooterImage { get; set; }

    [JsonProperty("headerImage")]
    public string HeaderImage { get; set; }

    /// <summary>
    /// Get-only, so Newtonsoft writes it but skips it on read. A null or zero-length array gives
    /// true, and one entry gives false.
    /// </summary>
    [JsonProperty("noDataFound")]
    public bool NoDataFound => DuplicatedAssetNumberModelCatalog is null || DuplicatedAssetNumberModelCatalog.Length == 0;

    [JsonProperty("performBy")]
    public string PerformBy { get; set; }

    [JsonProperty("showPageNumber")]
    public bool ShowPageNumber { get; set; }

    [JsonProperty("showTotalPages")]
    public bool ShowTotalPages { get; set; }
}

public class DuplicatedAssetNumberModelCatalog : ValueObject
{
    [JsonProperty("assetId")]
    public string AssetId { get; set; }

    [JsonProperty("assetNumber")]
    public string AssetNumber { get; set; }

    [JsonProperty("location")]
    public string Location { get; set; }

    [JsonProperty("locationId")]
    public string LocationId { get; set; }

    [JsonProperty("owner")]
    public string Owner { get; set; }

    [JsonProperty("ownerId")]
    public string OwnerId { get; set; }

    [JsonProperty("serialNumber")]
    public string SerialNumber { get; set; }
}
