/*
 * Input for the asset-with-attribute report; on top of the ReportInputParameter base it adds only
 * the list of asset identifiers, read from "assetIds".
 */
using PribeVio.Ignite.Jobs.Reporting;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetWithAttribute
{
    public class AssetWithAttributeReportInputParameters : ReportInputParameter, IAssetWithAttributeReportInputParameters
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "assetIds")]
        public string[] AssetIds { get; set; }

        #endregion
    }
}
