/*
 * Report job input naming a reorder and a set of asset ids under camelCase JSON keys, with setters
 * limited to this assembly.
 */
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reorders;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.ReorderEmailReport
{
    public class ReorderEmailParameters : ReportInputParameter, IReorderEmailParameters
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; internal set; }

        [JsonProperty("reorder")]
        public IReorder Reorder { get;  internal set; }
    }
}
