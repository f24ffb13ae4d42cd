/*
 * Builds the JSON payload for the LOLER report in the same way as DropsReportModel, but over
 * SafetyReportModelAsset rows. The caller sets AssetList and AssetListDiscrepancy, and the
 * getter-only properties derive the joined numbers, the discrepancy rows and the empty flags
 * during serialization. Unlike the drops model, the PO and order number lists here trim their
 * values and also draw on AssetListDiscrepancy. Both arrays must be non-null before any derived
 * property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Safety.LolerReport
{
    using PribeVio.Ignite.Jobs.Reporting;

    using Newtonsoft.Json;

    public class LolerReportModel : SafetyReportModel
    {
        #region Public Properties

        [JsonProperty(PropertyName = "assetList")]
        public SafetyReportModelAsset[] AssetList
        {
            get;
            set;
        }

        /// <summary>
        /// JsonIgnore keeps this list out of the output; it reaches the JSON only through
        /// discrepancyReport and the joined number lists.
        /// </summary>
        [JsonIgnore]
        public SafetyReportModelAsset[] AssetListDiscrepancy
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "coverImage")]
        public string CoverImage { get; set; }

        [JsonProperty(PropertyName = "custPONumbers")]
        public string CustPONumbers
        {
            get
            {
                // Values from both lists are trimmed and merged with Union, which already drops
                // duplicates, so "A " in AssetList and "A" in AssetListDiscrepancy yield a single
                // "A". Only null or empty values become "Empty", so a whitespace-only number trims
                // to an empty entry.
                var values = this.AssetList.Select(n => string.IsNullOrEmpty(n.FormDetails.CustPONumber) ? "Empty" : n.FormDetails.CustPONumber.Trim()).Union(this.AssetListDiscrepancy.Select(n => string.IsNullOrEmpty(n.FormDetails.CustPONumber) ? "Empty" : n.FormDetails.CustPONumber.Trim())).Distinct().ToArray();
                return string.Join(", ", values);
            }
        }

        [JsonProperty(PropertyName = "discrepancyNoDataFound")]
        public bool DiscrepancyNoDataFound { get { return this.DiscrepancyReport.Length == 0; } }

        [JsonProperty(PropertyName = "discrepancyReport")]
        public DiscrepancyReportModel[] DiscrepancyReport
        {
            get
            {
                var result = new List<DiscrepancyReportModel>();
                foreach (var asset in this.AssetListDiscrepancy)
                {
                    // Same rule as the drops report: each pass/fail field whose Result equals
                    // DefaultValues[1] becomes one row.
                    foreach (var item in asset.FormDetails.Sections.SelectMany(n => n.Fields).Where(n => n.IsPassFail && n.DefaultValues != null && n.DefaultValues.Length > 1 && n.DefaultValues[1] == n.Result).ToList())
                    {
                        result.Add(new DiscrepancyReportModel { Attachment = item.Attachment, AssetDescription = asset.Description, AssetLocation=asset.Location, AssetNumber=asset.AssetNumber, Comments=item.Notes, TaskDiscription = item.FieldDescription });

                    }
                }
                return result.ToArray();

            }
        }

        [JsonProperty(PropertyName = "endDate")]
        public string EndDate { get; set; }

        [JsonProperty(PropertyName = "formNoDataFound")]
        public bool FormNoDataFound { get { return this.AssetList.Length == 0; } }

        /// <summary>
        /// AssetListDiscrepancy is not checked directly here, so assets that appear only in that
        /// list count as data only if they produce at least one discrepancy row.
        /// </summary>
        [JsonProperty(PropertyName = "noDataFound")]
        public bool NoDataFound { get { return this.AssetList.Length == 0 && this.DiscrepancyReport.Length == 0; } }

        [JsonProperty(PropertyName = "orderNumbers")]
        public string OrderNumbers
        {
            get
            {
                var values = this.AssetList.Select(n => string.IsNullOrEmpty(n.FormDetails.OrderNumber) ? "Empty" : n.FormDetails.OrderNumber.Trim()).Union(this.AssetListDiscrepancy.Select(n => string.IsNullOrEmpty(n.FormDetails.OrderNumber) ? "Empty" : n.FormDetails.OrderNumber.Trim())).Distinct().ToArray();
                return string.Join(", ", values);
            }
        }

        [JsonProperty(PropertyName = "startDate")]
        public string StartDate { get; set; }

        #endregion Public Properties
    }
}
