/*
 * Carries the filters and display options that select the forms and assets for a safety report,
 * read from JSON under the quoted property names. The text filters AssetNumber, AssetSerialNumber,
 * CustPO and Order each come with an Exact flag and an Operation string. Some criteria come in
 * both a single and a list form: Location and Locations, Order and Orders, and FormTemplate and
 * FormTemplateIds. The completed-date bounds and Status are nullable, so each can be left unset.
 * ShowDateTime, ShowParameters and ShowUser are display switches rather than filters.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using System;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety
{
    public class SafetyReportParameters : ReportInputParameter, ISafetyReportInputParameters
    {
        /// <summary>
        /// Asset identifiers as strings. It sits beside the AssetNumber text filter, so an asset
        /// can be picked by id or by number.
        /// </summary>
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("assetNumber")]
        public string  AssetNumber { get; set; }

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

        [JsonProperty("attributes")]
        public IdNameValueObject[] Attributes { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }
        
        /// <summary>
        /// The completed-date range is two nullable ends, so either bound can be given alone.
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

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Forms typed by the IForm interface, so any implementation can be passed in.
        /// </summary>
        [JsonProperty("forms")]
        public IForm[] Forms { get; set; }

        [JsonProperty("formTemplate")]
        public IdNameValueObject FormTemplate { get; set; }

        [JsonProperty("formTemplateIds")]
        public string[] FormTemplateIds { get; set; }

        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }

        [JsonProperty("ids")]
        public string[] Ids { get; set; }

        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("locations")]
        public IdNameValueObject[] Locations { get; set; }

        /// <summary>
        /// A flag beside Order and Orders. Its effect on which of the two applies is decided by the
        /// code that reads these parameters.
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

        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }

        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }

        [JsonProperty("pmai")]
        public bool PMAI { get; set; }

        [JsonProperty("reportTemplateId")]
        public string ReportTemplateId { get; set; }

        [JsonProperty("searchAssetCurrentState")]
        public bool SearchAssetCurrentState { get; set; }

        [JsonProperty("showDateTime")]
        public bool ShowDateTime { get; set; }

        [JsonProperty("showParameters")]
        public bool ShowParameters { get; set; }

        [JsonProperty("showUser")]
        public bool ShowUser { get; set; }

        /// <summary>
        /// Nullable, so a request can leave out the form status.
        /// </summary>
        [JsonProperty("status")]
        public FormStatus? Status { get; set; }

        [JsonProperty("tags")]
        public TagAssociation[] Tags { get; set; }


    }
}
