/*
 * Report input whose only member is a settable array of asset ids.
 */
using PribeVio.Ignite.Jobs.Reporting;

namespace PribeVio.TESSALink.Model.Reports.AssetWithAttribute
{
    public interface IAssetWithAttributeReportInputParameters : IReportInputParameter
    {
        string[] AssetIds { get; set; }
    }
}
