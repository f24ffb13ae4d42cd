/*
 * JSON input shapes for four report types: asset-with-attribute, category, cert-check-flag and
 * safety. None carry DataAnnotations, so every field is optional at binding and absent values keep
 * their C# defaults: null for references and nullable values, false for flags, and 0 for offsets
 * and non-nullable enums, except that AssetWithAttributeInputMessage starts OutputFormat at pdf.
 * The cert-check and safety types share asset number, serial number, location, owner and tag
 * filters; the safety type also carries Operation strings, order and customer PO filters, form
 * criteria and display flags.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.AssetWithAttribute;
using PribeVio.TESSALink.Model.Reports.CategoryReport;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Tags;
using System;
using Newtonsoft.Json;
using PribeVio.Ignite.Jobs.Reporting;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport
{
    public class AssetWithAttributeInputMessage : IAssetWithAttributeReportInputParameters
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }

        /// <summary>
        /// The initializer runs at construction and Newtonsoft only assigns properties present in
        /// the JSON, so a body holding just assetIds yields OutputFormat pdf; the sibling types
        /// have no such initializer.
        /// </summary>
        [JsonProperty("outputFormat")]
        public ReportOutputFormat OutputFormat { get; set; } = ReportOutputFormat.pdf;
    }

    public class CategoryReportInputMessage : ICategoryReportInputMessage
    {
        [JsonProperty("outputFormat")]
        public ReportOutputFormat OutputFormat { get; set; }

        /// <summary>
        /// Opaque strings passed on as sent; this type gives them no meaning or format.
        /// </summary>
        [JsonProperty("parameter1")]
        public string Parameter1 { get; set; }

        [JsonProperty("parameter2")]
        public string Parameter2 { get; set; }
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }
    }

    public class CertCheckFlagInputMessage : ICertCheckFlagInputMessage
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        /// <summary>
        /// Unlike the safety input, these Exact flags have no matching Operation string.
        /// </summary>
        [JsonProperty("assetNumberExact")]
        public bool AssetNumberExact { get; set; }
        [JsonProperty("assetSerialNumber")]
        public string AssetSerialNumber { get; set; }
        [JsonProperty("assetSerialNumberExact")]
        public bool AssetSerialNumberExact { get; set; }      
        /// <summary>
        /// Each bound is nullable and set independently; nothing checks that dateStart precedes
        /// dateEnd.
        /// </summary>
        [JsonProperty("dateEnd")]
        public DateTime? DateEnd { get; set; }
        [JsonProperty("dateStart")]
        public DateTime? DateStart { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }
        [JsonProperty("locations")]
        public IdNameValueObject[] Locations { get; set; }
        [JsonProperty("outputFormat")]
        public ReportOutputFormat OutputFormat { get; set; }
        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }
        [JsonProperty("reportTemplateId")]
        public string ReportTemplateId { get; set; }
        [JsonProperty("scheduleName")]
        public string ScheduleName { get; set; }
        /// <summary>
        /// An array, so several asset statuses can be sent at once; an omitted status leaves it
        /// null, not empty.
        /// </summary>
        [JsonProperty("status")]
        public AssetStatusType[] Status { get; set; }
        /// <summary>
        /// TagAssociation entries, a different element type from the IdNameValueObject tags of the
        /// asset report input.
        /// </summary>
        [JsonProperty("tags")]
        public TagAssociation[] Tags { get; set; }
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }
    }

    public class SafetyInputMessage : ISafetyInputMessage
    {
        /// <summary>
        /// Both assetIds and ids exist as separate arrays and are bound independently.
        /// </summary>
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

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
        [JsonProperty("attributes")]
        public IdNameValueObject[] Attributes { get; set; }    
        [JsonProperty("comments")]
        public string Comments { get; set; }    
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
        /// Declared as the interface IForm, so this class does not fix the concrete form type of
        /// each element.
        /// </summary>
        [JsonProperty("forms")]
        public IForm[] Forms { get; set; }
        [JsonProperty("formTemplate")]
        public IdNameValueObject FormTemplate { get; set; }
        /// <summary>
        /// A template id list sits beside the single formTemplate object; nothing in this class
        /// reconciles them.
        /// </summary>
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
        /// Order, orders and multipleOrder are all bound as sent; no attribute enforces which
        /// combination is present.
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
        public ReportOutputFormat OutputFormat { get; set; }    
        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }    
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }    
        /// <summary>
        /// The JSON name is lowercase pmai while the C# name is all caps.
        /// </summary>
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
        /// Nullable, so omitting status yields null, distinct from every FormStatus value.
        /// </summary>
        [JsonProperty("status")]
        public FormStatus? Status { get; set; }    
        [JsonProperty("tags")]
        public TagAssociation[] Tags { get; set; }    
        /// <summary>
        /// An int with no range check; absent means 0.
        /// </summary>
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }
    }
}
