/*
 * Defines the output shape of the periodic assets report. The model holds the asset rows plus
 * header and footer images, page-numbering flags, the report date and the user name. Each detail
 * row describes one asset. Two values are computed on read rather than stored: each row's Aging
 * and the model's NoDataFound. Both are serialized, so they are worked out again each time the
 * object is written to JSON.
 */
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport
{
    public class PeriodicAssetsReportDetail : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Compares calendar dates only: the date part of DueDateDateTime minus today's UTC date. A
        /// due date three days ahead gives 3, one two days past gives -2, and today gives 0.
        /// DueDateDateTime is used as stored, whatever its Kind. Because it reads the clock, the
        /// same row serializes a different value on a later day.
        /// </summary>
        [JsonProperty("aging")]
        public int Aging => DueDateDateTime.Date.Subtract(DateTime.UtcNow.Date).Days;
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// A preformatted string kept beside DueDateDateTime; only the DateTime feeds Aging.
        /// </summary>
        [JsonProperty("dueDate")]
        public string DueDate { get; set; }
        [JsonProperty("dueDateDateTime")]
        public DateTime DueDateDateTime { get; set; }
        [JsonProperty("dueStatus")]
        public Ignite.DueStatus DueStatus { get; set; }
        [JsonProperty("formTemplate")]
        public string FormTemplate { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable, so a row without coordinates serializes null for
        /// them.
        /// </summary>
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("longitude")]
        public double? Longitude { get; set; }
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }
        [JsonProperty("owner")]
        public string Owner { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("tags")]
        public string[] Tags { get; set; }
    }

    public class PeriodicAssetsReportModel : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("assetList")]
        public PeriodicAssetsReportDetail[] AssetList { get; set; }
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        /// <summary>
        /// A null or empty AssetList marks the report as having no data.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound => AssetList == null || AssetList.Length == 0;
        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
    }
}
