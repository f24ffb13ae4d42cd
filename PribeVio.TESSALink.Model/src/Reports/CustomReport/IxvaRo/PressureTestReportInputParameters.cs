/*
 * Filter set that a pressure test report job receives as JSON; it derives from
 * ReportInputParameter and implements IPressureTestReportInputParameters. Four free-text filters
 * (AssetNumber, AssetSerialNumber, CustPO, Order) each come as a group of a value, an Exact flag
 * and an Operation string. The remaining properties narrow by a completion date range, by
 * IdNameValueObject references for form template, form type, location and owner, and by optional
 * status, tags and performer. They also pick the report template and the output format.
 */
using System;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public class PressureTestReportInputParameters : PribeVio.Ignite.Jobs.Reporting.ReportInputParameter, IPressureTestReportInputParameters
    {
        /// <summary>
        /// Each of the four text filters uses the same key pattern: name, nameExact and
        /// nameOperation. A new filter added in this style needs all three properties and keys.
        /// </summary>
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        [JsonProperty("assetNumberExact")]
        public bool AssetNumberExact { get; set; }
        [JsonProperty("assetNumberOperation")]
        public string AssetNumberOperation { get; set; }
        [JsonProperty("assetSerialNumber")]
        public string AssetSerialNumber { get; set; }
        [JsonProperty("assetSerialNumberExact")]
        public bool AssetSerialNumberExact { get; set; }
        [JsonProperty("assetSerialNumberOperation")]
        public string AssetSerialNumberOperation { get; set; }
        /// <summary>
        /// Both bounds are nullable, so a payload may omit either one and it stays null instead of
        /// becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty("completedDateEnd")]
        public DateTime? CompletedDateEnd { get; set; }
        [JsonProperty("completedDateStart")]
        public DateTime? CompletedDateStart { get; set; }
        [JsonProperty("custPO")]
        public string CustPO { get; set; }
        [JsonProperty("custPOExact")]
        public bool CustPOExact { get; set; }
        [JsonProperty("custPOOperation")]
        public string CustPOOperation { get; set; }
        [JsonProperty("formTemplate")]
        public IdNameValueObject FormTemplate { get; set; }
        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }
        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }
        /// <summary>
        /// Order is one string and Orders is an array. The MultipleOrder bool sits beside them, and
        /// nothing in this class checks that it agrees with which of the two is filled.
        /// </summary>
        [JsonProperty("multipleOrder")]
        public bool MultipleOrder { get; set; }
        [JsonProperty("order")]
        public string Order { get; set; }
        [JsonProperty("orderExact")]
        public bool OrderExact { get; set; }
        [JsonProperty("orderOperation")]
        public string OrderOperation { get; set; }
        [JsonProperty("orders")]
        public string[] Orders { get; set; }
        [JsonProperty("outputFormat")]
        public PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }
        [JsonProperty("reportTemplateId")]
        public string ReportTemplateId { get; set; }
        /// <summary>
        /// The explicit false matches the bool default, so an omitted key and an explicit false
        /// give the same value.
        /// </summary>
        [JsonProperty("searchAssetCurrentState")]
        public bool SearchAssetCurrentState { get; set; } = false;
        /// <summary>
        /// Nullable, so a missing status key leaves null rather than default(FormStatus).
        /// </summary>
        [JsonProperty("status")]
        public FormStatus? Status { get; set; }
        [JsonProperty("tags")]
        public TagAssociation[] Tags { get; set; }
    }
}
