/*
 * Filter and display options for an asset report, bound from JSON. The number, partialNumber,
 * modelNumber and serialNumber criteria each come as a value, an Exact flag and an Operation
 * string, while date criteria come as nullable start and end pairs. No DataAnnotations appear, so
 * any combination of fields, including none, binds without a validation error.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Reports;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using PribeVio.TESSALink.Model.Tags;
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using PribeVio.TESSALink.Model.Reports.CategoryReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.AssetWithAttribute;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Administrative;

namespace PribeVio.TESSALink.WebApi.Messages.Reports
{
    public class AssetReportInputMessage : IAssetReportInputMessage
    {
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        [JsonProperty("chipId")]
        public string ChipId { get; set; }

        /// <summary>
        /// Nullable, so an omitted bound stays null and can be told apart from a real date; start
        /// and end are set independently and nothing checks that start precedes end.
        /// </summary>
        [JsonProperty("creationDateEnd")]
        public DateTime? CreationDateEnd { get; set; }

        [JsonProperty("creationDateStart")]
        public DateTime? CreationDateStart { get; set; }

        [JsonProperty("currentStatus")]
        public string CurrentStatus { get; set; }

        [JsonProperty("dateOfManufactureEnd")]
        public DateTime? DateOfManufactureEnd { get; set; }

        [JsonProperty("dateOfManufactureStart")]
        public DateTime? DateOfManufactureStart { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("expiryDateEnd")]
        public DateTime? ExpiryDateEnd { get; set; }

        [JsonProperty("expiryDateStart")]
        public DateTime? ExpiryDateStart { get; set; }

        /// <summary>
        /// Explicit asset ids, bound as sent; null when omitted.
        /// </summary>
        [JsonProperty("ids")]
        public string[] Ids { get; set; }

        [JsonProperty("inServiceDateEnd")]
        public DateTime? InServiceDateEnd { get; set; }

        [JsonProperty("inServiceDateStart")]
        public DateTime? InServiceDateStart { get; set; }

        /// <summary>
        /// A single location and a locations array both exist; nothing in this class requires one
        /// over the other or keeps them consistent.
        /// </summary>
        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("locations")]
        public IdNameValueObject[] Locations { get; set; }

        [JsonProperty("manufacturer")]
        public IdNameValueObject Manufacturer { get; set; }

        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        /// <summary>
        /// An omitted flag deserializes to false.
        /// </summary>
        [JsonProperty("modelNumberExact")]
        public bool ModelNumberExact { get; set; }

        /// <summary>
        /// Free text taken as sent; no set of allowed values is enforced in this class.
        /// </summary>
        [JsonProperty("modelNumberOperation")]
        public string ModelNumberOperation { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("numberExact")]
        public bool NumberExact { get; set; }

        [JsonProperty("numberOperation")]
        public string NumberOperation { get; set; }

        /// <summary>
        /// A non-nullable enum, so when omitted it takes the enum's zero value.
        /// </summary>
        [JsonProperty("outputFormat")]
        public PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }

        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }

        [JsonProperty("partialNumber")]
        public string PartialNumber { get; set; }

        [JsonProperty("partialNumberExact")]
        public bool PartialNumberExact { get; set; }

        [JsonProperty("partialNumberOperation")]
        public string PartialNumberOperation { get; set; }

        [JsonProperty("reportTemplateId")]
        public string ReportTemplateId { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("serialNumberExact")]
        public bool SerialNumberExact { get; set; }

        [JsonProperty("serialNumberOperation")]
        public string SerialNumberOperation { get; set; }

        /// <summary>
        /// The three show flags default to false when absent from the JSON.
        /// </summary>
        [JsonProperty("showDateTime")]
        public bool ShowDateTime { get; set; }

        [JsonProperty("showParameters")]
        public bool ShowParameters { get; set; }

        [JsonProperty("showUser")]
        public bool ShowUser { get; set; }

        /// <summary>
        /// Tags here are IdNameValueObject entries, unlike the TagAssociation arrays used by the
        /// category and pressure test report inputs.
        /// </summary>
        [JsonProperty("tags")]
        public IdNameValueObject[] Tags { get; set; }

        /// <summary>
        /// An int with no range check; an omitted value becomes 0.
        /// </summary>
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }
    }
}
