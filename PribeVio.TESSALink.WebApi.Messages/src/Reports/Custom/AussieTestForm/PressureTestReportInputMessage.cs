/*
 * JSON input for a pressure test report's filters and output options. Each of its properties also
 * appears on SafetyInputMessage under the same JSON name and type, so under Newtonsoft's default
 * settings a safety filter payload binds here too, with its extra fields ignored. No
 * DataAnnotations appear, so every field is optional and absent values keep their C# defaults.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.Custom.AussieTestForm
{
    public class PressureTestReportInputMessage : IPressureTestReportInputMessage
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        /// <summary>
        /// Each text criterion comes as a value, an Exact flag and an Operation string, bound
        /// independently with no cross-check.
        /// </summary>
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
        /// Nullable bounds, so either side may be absent; nothing checks that start precedes end.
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
        /// The single order, the orders array and the multipleOrder flag are all bound as sent; no
        /// attribute enforces which combination is present.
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
        /// <summary>
        /// A non-nullable enum, so when absent it takes its zero value.
        /// </summary>
        [JsonProperty("outputFormat")]
        public PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }
        [JsonProperty("reportTemplateId")]
        public string ReportTemplateId { get; set; }
        [JsonProperty("searchAssetCurrentState")]
        public bool SearchAssetCurrentState { get; set; }
        /// <summary>
        /// Null when omitted, distinct from every FormStatus value.
        /// </summary>
        [JsonProperty("status")]
        public FormStatus? Status { get; set; }
        /// <summary>
        /// TagAssociation entries, the same element type the safety input uses.
        /// </summary>
        [JsonProperty("tags")]
        public TagAssociation[] Tags { get; set; }        
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }
    }
}
