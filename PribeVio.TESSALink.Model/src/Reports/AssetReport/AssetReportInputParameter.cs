/*
 * Carries the filter and display options for an asset report as a JSON-mapped object. Each
 * property is bound to a camelCase key, and the class adds them to the ReportInputParameter base
 * and the IAssetReportInputParameter contract. It holds no logic; whatever runs the report reads
 * these values after deserialization. Text filters come in groups of a value, an Exact flag and an
 * Operation string. Date filters come in nullable Start/End pairs.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReport
{
    public sealed class AssetReportInputParameter: ReportInputParameter, IAssetReportInputParameter
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "barcode")]
        public string Barcode { get; set; }

        [JsonProperty(PropertyName = "chipId")]
        public string ChipId { get; set; }

        /// <summary>
        /// Date filters are nullable pairs, so a JSON object can give one bound, both or neither;
        /// an omitted bound stays null rather than becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "creationDateEnd")]
        public DateTime? CreationDateEnd { get; set; }

        [JsonProperty(PropertyName = "creationDateStart")]
        public DateTime? CreationDateStart { get; set; }

        [JsonProperty(PropertyName = "currentStatus")]
        public string CurrentStatus { get; set; }

        [JsonProperty(PropertyName = "dateOfManufactureEnd")]
        public DateTime? DateOfManufactureEnd { get; set; }

        [JsonProperty(PropertyName = "dateOfManufactureStart")]
        public DateTime? DateOfManufactureStart { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "expiryDateEnd")]
        public DateTime? ExpiryDateEnd { get; set; }

        [JsonProperty(PropertyName = "expiryDateStart")]
        public DateTime? ExpiryDateStart { get; set; }

        /// <summary>
        /// An array of identifiers; a missing "ids" key leaves it null, not an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "ids")]
        public string[] Ids { get; set; }

        [JsonProperty(PropertyName = "inServiceDateEnd")]
        public DateTime? InServiceDateEnd { get; set; }

        [JsonProperty(PropertyName = "inServiceDateStart")]
        public DateTime? InServiceDateStart { get; set; }

        /// <summary>
        /// Location holds one IdNameValueObject under "location", while Locations holds several
        /// under "locations"; each key is read into its own property.
        /// </summary>
        [JsonProperty(PropertyName = "location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty(PropertyName = "locations")]
        public IdNameValueObject[] Locations { get; set; }

        [JsonProperty(PropertyName = "manufacturer")]
        public IdNameValueObject Manufacturer { get; set; }

        [JsonProperty(PropertyName = "modelNumber")]
        public string ModelNumber { get; set; }

        /// <summary>
        /// Bool flags such as this one default to false when the key is absent, unlike the nullable
        /// dates, which stay null.
        /// </summary>
        [JsonProperty(PropertyName = "modelNumberExact")]
        public bool ModelNumberExact { get; set; }

        /// <summary>
        /// The operation is a free string; no set of allowed values is enforced here.
        /// </summary>
        [JsonProperty(PropertyName = "modelNumberOperation")]
        public string ModelNumberOperation { get; set; }

        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "numberExact")]
        public bool NumberExact { get; set; }

        [JsonProperty(PropertyName = "numberOperation")]
        public string NumberOperation { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public IdNameValueObject Owner { get; set; }

        [JsonProperty(PropertyName = "partialNumber")]
        public string PartialNumber { get; set; }

        [JsonProperty(PropertyName = "partialNumberExact")]
        public bool PartialNumberExact { get; set; }

        [JsonProperty(PropertyName = "partialNumberOperation")]
        public string PartialNumberOperation { get; set; }

        [JsonProperty(PropertyName = "reportTemplateId")]
        public string ReportTemplateId { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "serialNumberExact")]
        public bool SerialNumberExact { get; set; }

        [JsonProperty(PropertyName = "serialNumberOperation")]
        public string SerialNumberOperation { get; set; }

        /// <summary>
        /// ShowDateTime, ShowParameters and ShowUser are plain booleans, false unless the JSON sets
        /// them to true.
        /// </summary>
        [JsonProperty(PropertyName = "showDateTime")]
        public bool ShowDateTime { get; set; }

        [JsonProperty(PropertyName = "showParameters")]
        public bool ShowParameters { get; set; }

        [JsonProperty(PropertyName = "showUser")]
        public bool ShowUser { get; set; }

        [JsonProperty(PropertyName = "tags")]
        public IdNameValueObject[] Tags { get; set; }


        #endregion
    }
}
