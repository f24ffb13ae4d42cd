using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.Aldato;

/// <summary>
/// Represents a report model for a Aldato Label report.
/// </summary>
public class AldatoLabelReportModel : ValueObject
{
    /// <summary>
    /// Initialized with default! only to silence the nullable warning; the array is still null
    /// until a caller sets it.
    /// </summary>
    [JsonProperty("assetList")]
    public AldatoLabelReportAssetModel[] AssetList { get; set; } = default!;
}

/// <summary>
/// Represents a report model for an asset in a Aldato Label report.
/// </summary>
public class AldatoLabelReportAssetModel : ValueObject
{
    [JsonProperty("additionalClientData")]
    public string? AdditionalClientData { get; set; }

    [JsonProperty("assemblyMaxWPBar")]
    public string? AssemblyMaxWPBar { get; set; }

    [JsonProperty("barcode")]
    public string? Barcode { get; set; }

    [JsonProperty("dateOfManufacture")]
    public string? DateOfManufacture { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Number is the only asset field declared non-nullable, so every label is expected to carry
    /// it; the others may be null and print blank.
    /// </summary>
    [JsonProperty("number")]
    public string Number { get; set; } = default!;

    [JsonProperty("serialNumber")]
    public string? SerialNumber { get; set; }
}
