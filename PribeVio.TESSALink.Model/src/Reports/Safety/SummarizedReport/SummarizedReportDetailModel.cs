/*
 * Groups the assets that share an order and customer PO number. It derives a comma-separated list
 * of their owners for serialization.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Safety.SummarizedReport
{
    public class SummarizedReportDetailModel : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("assetList")]
        public SafetyReportModelAsset[] AssetList { get; set; }
        [JsonProperty("assetOwners")]
        public string AssetOwners
        {
            get
            {
                // A null or empty AssetList yields an empty string rather than null.
                if (AssetList != null && AssetList.Any())
                {
                    // Duplicate owners collapse before sorting with the default string comparer.
                    // Owners B, A, B give "A, B". A null owner survives Distinct, sorts first and
                    // joins as empty text.
                    return string.Join(", ", AssetList.Select(n => n.Owner).Distinct().OrderBy(n => n));
                }

                return string.Empty;
            }
        }
        [JsonProperty("custPONumber")]
        public string CustPONumber { get; set; }
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }
    }
}
