/*
 * Read-only settings for an asset report's header and footer images, page numbering and a no-data
 * flag.
 */
namespace PribeVio.TESSALink.Model.Reports.AssetReports
{
    public interface IAssetReportModel
    {
        string FooterImage { get; }
        string HeaderImage { get; }
        bool NoDataFound { get; }
        bool ShowPageNumber { get; }
        bool ShowTotalPages { get; }
    }
}
