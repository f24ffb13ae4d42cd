/*
 * Builds the JSON payload for the drops report. The caller sets two asset arrays, and getter-only
 * properties derive the rest when Json.NET serializes the object. AssetList feeds the joined PO
 * and order numbers and the form-empty flag. AssetListDiscrepancy is not serialized itself; it is
 * scanned for flagged pass/fail fields to produce the discrepancyReport rows. Both arrays must be
 * non-null before serialization, because the getters read their Length or enumerate them.
 */
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Safety.DropsReport
{
    using PribeVio.Ignite.Jobs.Reporting;

    using Newtonsoft.Json;

    public class DropsReportModel : SafetyReportModel
    {
        #region Public Properties

        [JsonProperty(PropertyName = "assetList")]
        public DropsReportModelAsset[] AssetList { get; set; }

        [JsonIgnore]
        public DropsReportModelAsset[] AssetListDiscrepancy { get; set; }

        [JsonProperty(PropertyName = "coverImage")]
        public string CoverImage { get; set; }

        [JsonProperty(PropertyName = "custPONumbers")]
        public string CustPONumbers
        {
            get
            {
                // Null or empty PO numbers become "Empty" and duplicates are dropped, keeping
                // first-seen order; for POs "A", "", "A" and null the result is "A, Empty".
                var values = this.AssetList.Select(n => string.IsNullOrEmpty(n.FormDetails.CustPONumber) ? "Empty" : n.FormDetails.CustPONumber).Distinct().ToArray();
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
                    // A field counts as a discrepancy when it is pass/fail, has at least two
                    // DefaultValues, and its Result equals the second one. With DefaultValues
                    // {"x","y"}, a Result of "y" adds a row and "x" does not. One row is added per
                    // matching field, so one asset can yield several rows.
                    foreach (var item in asset.FormDetails.Sections.SelectMany(n => n.Fields).Where(n => n.IsPassFail && n.DefaultValues != null && n.DefaultValues.Length > 1 && n.DefaultValues[1] == n.Result).ToList())
                    {
                        result.Add(new DiscrepancyReportModel { Attachment = item.Attachment, AssetDescription = asset.Description, AssetLocation = asset.Location, AssetNumber = asset.AssetNumber, Comments = item.Notes, TaskDiscription = item.FieldDescription });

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
        /// DiscrepancyReport is rebuilt on every read, so this flag and DiscrepancyNoDataFound each
        /// repeat the full scan.
        /// </summary>
        [JsonProperty(PropertyName = "noDataFound")]
        public bool NoDataFound { get { return this.AssetList.Length == 0 && this.DiscrepancyReport.Length == 0; } }

        [JsonProperty(PropertyName = "orderNumbers")]
        public string OrderNumbers
        {
            get
            {
                var values = this.AssetList.Select(n => string.IsNullOrEmpty(n.FormDetails.OrderNumber) ? "Empty" : n.FormDetails.OrderNumber).Distinct().ToArray();
                return string.Join(", ", values);
            }
        }

        [JsonProperty(PropertyName = "pmai")]
        public bool PMAI { get; set; }

        [JsonProperty(PropertyName = "startDate")]
        public string StartDate { get; set; }

        #endregion Public Properties
    }
}
