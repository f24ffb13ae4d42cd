/*
 * Carries the filters and display options for a periodic assets report. It is a parameter class
 * that derives from ReportInputParameter and implements IPeriodicAssetsReportInputParameters. Each
 * property is bound to a camel-case JSON key through Newtonsoft.Json, so JSON input with those
 * keys maps directly onto it. Nullable members let a missing key stay null instead of taking a
 * default value. TagParamater extends TagAssociation with a tag name for the tag filter.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport
{
    using PribeVio.TESSALink.Model.CertCheck;
    using PribeVio.TESSALink.Model.CertMap;
    using PribeVio.TESSALink.Model.Tags;
    using Newtonsoft.Json;
    /// <summary>
    /// The JsonProperty keys, not the C# property names, set the wire format, so a property can be
    /// renamed safely but changing a key breaks existing JSON input.
    /// </summary>
    public sealed class PeriodicAssetsReportInputParameters : ReportInputParameter, IPeriodicAssetsReportInputParameters
    {
        /// <summary>
        /// BeginDate and EndDate are nullable, so an absent key deserializes to null rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("beginDate")]
        public Nullable<System.DateTime> BeginDate { get; set; }
        [JsonProperty("certCheckStatus")]
        public ResultType[] CertCheckStatus { get; set; }
        [JsonProperty("certMapSearchType")]
        public CertMapSearchType CertMapSearchType { get; set; }
        /// <summary>
        /// These due-status filters are plain strings, while the report rows carry the
        /// Ignite.DueStatus enum.
        /// </summary>
        [JsonProperty("dueStatus")]
        public string[] DueStatus { get; set; }
        [JsonProperty("endDate")]
        public Nullable<System.DateTime> EndDate { get; set; }
        [JsonProperty("formTemplate")]
        public IdNameValueObject FormTemplate { get; set; }
        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }
        [JsonProperty("formTypes")]
        public IdNameValueObject[] FormTypes { get; set; }
        /// <summary>
        /// A nullable bool keeps an absent key (null) apart from an explicit false.
        /// </summary>
        [JsonProperty("includeSublocations")]
        public Nullable<bool> IncludeSublocations { get; set; }
        [JsonProperty("isCertMap")]
        public bool IsCertMap { get; set; }
        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }
        [JsonProperty("locations")]
        public IdNameValueObject[] Locations { get; set; }
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }
        /// <summary>
        /// Null when the key is absent; it is not forced to any enum member.
        /// </summary>
        [JsonProperty("orderNumberOperation")]
        public Nullable<SearchCriteriaOperation> OrderNumberOperation { get; set; }
        [JsonProperty("owners")]
        public IdNameValueObject[] Owners { get; set; }
        [JsonProperty("scheduleId")]
        public string ScheduleId { get; set; }
        [JsonProperty("scheduleName")]
        public string ScheduleName { get; set; }
        [JsonProperty("showDateTime")]
        public bool ShowDateTime { get; set; }
        [JsonProperty("showParameters")]
        public bool ShowParameters { get; set; }
        [JsonProperty("showUser")]
        public bool ShowUser { get; set; }
        [JsonProperty("status")]
        public string[] Status { get; set; }
        [JsonProperty("tags")]
        public TagParamater[] Tags { get; set; }
        /// <summary>
        /// A plain int, so an absent key yields 0.
        /// </summary>
        [JsonProperty("timezoneOffset")]
        public int TimezoneOffset { get; set; }
        [JsonProperty("userId")]
        public string UserId { get; set; }
    }

    /// <summary>
    /// Inherits every TagAssociation member and adds only TagName under the key "tagName".
    /// </summary>
    public class TagParamater: TagAssociation
    {
        [JsonProperty("tagName")]
        public string TagName { get; set; }
    }
}
