/*
 * Defines the data shape of the asset-with-attribute report. A root object holds an array of
 * assets and an int array under "highestNumberOfAttributes", and each asset carries its fields as
 * text plus its own array of attribute rows. All three types are JSON-mapped value objects with no
 * logic; they are filled elsewhere and read by their JSON keys.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetWithAttribute
{
    public class AssetWithAttributeReportModel : ValueObject
    {
        #region  Public Properties

        /// <summary>
        /// The C# name AssetModel maps to the JSON key "assets", so JSON consumers see "assets",
        /// not the property name.
        /// </summary>
        [JsonProperty(PropertyName = "assets")]
        public AssetReportModel[] AssetModel { get; set; }

        /// <summary>
        /// Only an int array is stored; nothing here ties its length or its entries to the assets
        /// array.
        /// </summary>
        [JsonProperty(PropertyName = "highestNumberOfAttributes")]
        public int[] HighestNumberOfAttributes { get; set; }


        #endregion
    }

    /// <summary>
    /// Every asset value, including the dates and HasChipIds, is stored as an already formatted
    /// string, so no date or boolean conversion happens on serialization.
    /// </summary>
    public class AssetReportModel : ValueObject
    {
        #region  Public Properties

        /// <summary>
        /// Maps to the JSON key "attributes"; each entry is one row holding a name, a unit and a
        /// value.
        /// </summary>
        [JsonProperty(PropertyName = "attributes")]
        public AttributeReportModel[] AttributeReportModel { get; set; }

        [JsonProperty(PropertyName = "barcode")]
        public string Barcode { get; set; }

        [JsonProperty(PropertyName = "createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty(PropertyName = "createdDate")]
        public string CreatedDate { get; set; }

        [JsonProperty(PropertyName = "currentStatus")]
        public string CurrentStatus { get; set; }

        [JsonProperty(PropertyName = "dateOfManufacture")]
        public string DateOfManufacture { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "ecoCircle")]
        public string EcoCircle { get; set; }

        [JsonProperty(PropertyName = "expiryDate")]
        public string ExpiryDate { get; set; }

        [JsonProperty(PropertyName = "hasChipIds")]
        public string HasChipIds { get; set; }

        [JsonProperty(PropertyName = "inServiceDate")]
        public string InServiceDate { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty(PropertyName = "modelNumber")]
        public string ModelNumber { get; set; }

        [JsonProperty(PropertyName = "modifiedDate")]
        public string ModifiedDate { get; set; }

        [JsonProperty(PropertyName = "nextDueDate")]
        public string NextDueDate { get; set; }

        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string Owner { get; set; }

        [JsonProperty(PropertyName = "partNumber")]
        public string PartNumber { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "tagNames")]
        public string TagNames { get; set; }

        [JsonProperty(PropertyName = "tenantName")]
        public string TenantName { get; set; }


        #endregion
    }

    public class AttributeReportModel : ValueObject
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "attributeName")]
        public string AttributeName { get; set; }

        /// <summary>
        /// A nullable MeasurementUnit, so an attribute without a unit serializes as null.
        /// </summary>
        [JsonProperty(PropertyName = "unitOfMeasurement")]
        public Ignite.Measurements.MeasurementUnit? UnitOfMeasurement { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        #endregion
    }
}
