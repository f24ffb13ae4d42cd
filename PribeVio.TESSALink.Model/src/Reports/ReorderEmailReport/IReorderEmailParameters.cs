using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reorders;

namespace PribeVio.TESSALink.Model.Reports.ReorderEmailReport
{
    /// <summary>
    /// The input of the reorder e-mail: the reorder and the assets it is for.
    /// </summary>
    public interface IReorderEmailParameters : IReportInputParameter
    {
        string[] AssetIds { get; }
        IReorder Reorder { get; }
    }
}
