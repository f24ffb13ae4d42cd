/*
 * Shapes the data for a WO valve survey report. The root holds a job name, a date string and an
 * array of WOValveSurveyReportAsset, where each asset lists one valve's identifiers, materials,
 * sizes, ratings, notes and photos. Every asset field is nullable, and Newtonsoft.Json serializes
 * each one under the key in its attribute.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.WO;

/// <summary>
/// Represents a report model for a WO Valve Survey report.
/// </summary>
public class WOValveSurveyReportModel : ValueObject
{
    /// <summary>
    /// The array is null until it is assigned. Unlike the other report models, this root has no
    /// NoDataFound flag, so an empty survey shows only as a null or empty array.
    /// </summary>
    [JsonProperty("assets")]
    public WOValveSurveyReportAsset[] Assets { get; set; } = default!;

    [JsonProperty("date")]
    public string Date { get; set; } = default!;

    /// <summary>
    /// JobName is written under the key "vesselName", so renaming the property does not change the
    /// JSON.
    /// </summary>
    [JsonProperty("vesselName")]
    public string JobName { get; set; } = default!;
}

/// <summary>
/// Represents a report model for an asset in a WO Valve Survey report.
/// </summary>
public class WOValveSurveyReportAsset : ValueObject
{
    [JsonProperty("actuation")]
    public string? Actuation { get; set; }

    [JsonProperty("assetNumber")]
    public string? AssetNumber { get; set; }

    [JsonProperty("bodyMaterial")]
    public string? BodyMaterial { get; set; }

    /// <summary>
    /// Many fields come in pairs with an Other variant, such as BodyMaterial and BodyMaterialOther.
    /// Both fields of a pair are serialized independently, and the model does not choose between
    /// them.
    /// </summary>
    [JsonProperty("bodyMaterialOther")]
    public string? BodyMaterialOther { get; set; }

    [JsonProperty("certRequired")]
    public string? CertRequired { get; set; }

    [JsonProperty("chipId")]
    public string? ChipId { get; set; }

    [JsonProperty("discMaterialOther")]
    public string? DiscMaterialOther { get; set; }

    [JsonProperty("discTrimMaterial")]
    public string? DiscTrimMaterial { get; set; }

    [JsonProperty("faceToFace")]
    public string? FaceToFace { get; set; }

    [JsonProperty("flangeStandard")]
    public string? FlangeStandard { get; set; }

    [JsonProperty("heatNumber")]
    public string? HeatNumber { get; set; }

    [JsonProperty("jobNotes")]
    public string? JobNotes { get; set; }

    [JsonProperty("linerMaterial")]
    public string? LinerMaterial { get; set; }

    [JsonProperty("linerMaterialOther")]
    public string? LinerMaterialOther { get; set; }

    [JsonProperty("manufacturer")]
    public string? Manufacturer { get; set; }

    [JsonProperty("manufacturerOther")]
    public string? ManufacturerOther { get; set; }

    [JsonProperty("operator")]
    public string? Operator { get; set; }

    [JsonProperty("operatorOther")]
    public string? OperatorOther { get; set; }

    /// <summary>
    /// Photos holds IdNameValueObject entries and, like every other field here, is null unless it
    /// is assigned.
    /// </summary>
    [JsonProperty("photos")]
    public IdNameValueObject[]? Photos { get; set; }

    [JsonProperty("pressureRatingOther")]
    public string? PressureRatingOther { get; set; }

    [JsonProperty("subsetOfPressureRating")]
    public string? SubsetOfPressureRating { get; set; }

    [JsonProperty("supplierName")]
    public string? SupplierName { get; set; }

    [JsonProperty("systemDescription")]
    public string? SystemDescription { get; set; }

    [JsonProperty("valveDiameter")]
    public string? ValveDiameter { get; set; }

    [JsonProperty("valveLocation")]
    public string? ValveLocation { get; set; }

    [JsonProperty("valveSize")]
    public string? ValveSize { get; set; }

    [JsonProperty("valveSizeOther")]
    public string? ValveSizeOther { get; set; }

    [JsonProperty("valveTopFlange")]
    public string? ValveTopFlange { get; set; }

    [JsonProperty("valveTopFlangeOther")]
    public string? ValveTopFlangeOther { get; set; }

    [JsonProperty("valveType")]
    public string? ValveType { get; set; }

    [JsonProperty("valveTypeOther")]
    public string? ValveTypeOther { get; set; }

    [JsonProperty("vesselNumber")]
    public string? VesselNumber { get; set; }

}
