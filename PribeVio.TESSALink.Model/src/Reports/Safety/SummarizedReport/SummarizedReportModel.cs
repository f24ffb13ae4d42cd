/*
 * Summarizes a safety report across all detail groups: counts per form result, distinct order and
 * PO number lists, and a discrepancy table built from failing fields. Each computed member
 * flattens every group's AssetList through SelectMany. SummarizedDetails, each AssetList and each
 * asset's FormDetails must therefore be non-null whenever the model is read or serialized. Nothing
 * is cached; each read walks the data again.
 */
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Safety.SummarizedReport
{
    public class SummarizedReportModel : SafetyReportModel
    {
        /// <summary>
        /// Has no setter and is skipped by JSON, so the computed members below read
        /// SummarizedDetails instead.
        /// </summary>
        [JsonIgnore]
        public SafetyReportModelAsset[] AssetList { get; }
        /// <summary>
        /// Each count matches FormResult exactly and case-sensitively against a literal, so a value
        /// spelled any other way falls into no count. Results Pass, Pass, Fail, Blackout give
        /// passCount 2, failCount 1, blackoutCount 1 and 0 for the others.
        /// </summary>
        [JsonProperty("blackoutCount")]
        public int BlackoutCount => SummarizedDetails.SelectMany(n => n.AssetList).Where(n => n.FormDetails.FormResult == "Blackout").Count();
        [JsonProperty("completedCount")]
        public int CompletedCount => SummarizedDetails.SelectMany(n => n.AssetList).Where(n => n.FormDetails.FormResult == "Completed").Count();
        [JsonProperty("custPONumbers")]
        public string CustPONumbers
        {
            get
            {
                // Null or empty PO numbers become "Empty" before duplicates are removed, and
                // first-seen order is kept. Values "", "A1", null, "A1" give "Empty, A1".
                var items = SummarizedDetails.SelectMany(n => n.AssetList).Select(n => string.IsNullOrEmpty(n.FormDetails.CustPONumber) ? "Empty" : n.FormDetails.CustPONumber).Distinct().ToArray();
                return string.Join(", ", items);
            }
        }
        [JsonProperty("discrepancyReport")]
        public DiscrepancyReportModel[] DiscrepancyReport
        {
            get
            {
                var result = new System.Collections.Generic.List<DiscrepancyReportModel>();
                // FormStatus.Fail.ToString() yields the member name "Fail", the same string
                // FailCount matches.
                var failingAssets = SummarizedDetails.SelectMany(n => n.AssetList).Where(n => n.FormDetails.FormResult == FormStatus.Fail.ToString()).ToList();
                foreach (var asset in failingAssets)
                {
                    // A field counts as failing when it is pass/fail and its Result equals the
                    // second DefaultValues entry. With DefaultValues {"Yes","No"}, Result "No"
                    // adds a row and "Yes" does not. The length check skips fields with fewer than
                    // two values before the index is read. Sections and each section's Fields must
                    // be non-null.
                    var failingFields = asset.FormDetails.Sections.SelectMany(n => n.Fields).Where(n => n.IsPassFail && n.DefaultValues != null && n.DefaultValues.Length > 1 && n.DefaultValues[1] == n.Result).ToList();
                    foreach (var failingField in failingFields)
                    {
                        result.Add(new DiscrepancyReportModel
                        {
                            Attachment = failingField.Attachment ?? string.Empty,
                            AssetDescription = asset.Description,
                            AssetLocation = asset.Location,
                            AssetNumber = asset.AssetNumber,
                            Comments = failingField.Notes,
                            TaskDiscription = failingField.FieldDescription
                        });
                    }
                }

                return result.ToArray();
            }
        }
        [JsonProperty("endDate")]
        public string EndDate { get; set; }
        [JsonProperty("failCount")]
        public int FailCount => SummarizedDetails.SelectMany(n => n.AssetList).Where(n => n.FormDetails.FormResult == "Fail").Count();
        [JsonProperty("inProgressCount")]
        public int InProgressCount => SummarizedDetails.SelectMany(n => n.AssetList).Where(n => n.FormDetails.FormResult == "In Progress").Count();
        /// <summary>
        /// True only for an empty array; SummarizedDetails must be set before this is read.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound => SummarizedDetails.Length == 0;
        [JsonProperty("orderNumbers")]
        public string OrderNumbers
        {
            get
            {
                // Built the same way as CustPONumbers, with blank order numbers shown as "Empty".
                var items = SummarizedDetails.SelectMany(n => n.AssetList).Select(n => string.IsNullOrEmpty(n.FormDetails.OrderNumber) ? "Empty" : n.FormDetails.OrderNumber).Distinct().ToArray();
                return string.Join(", ", items);
            }
        }
        /// <summary>
        /// The C# name differs from its JSON key "passCount".
        /// </summary>
        [JsonProperty("passCount")]
        public int PassForms => SummarizedDetails.SelectMany(n => n.AssetList).Where(n => n.FormDetails.FormResult == "Pass").Count();
        [JsonProperty("startDate")]
        public string StartDate { get; set; }
        [JsonProperty("summarizedDetails")]
        public SummarizedReportDetailModel[] SummarizedDetails { get; set; }
    }
}
