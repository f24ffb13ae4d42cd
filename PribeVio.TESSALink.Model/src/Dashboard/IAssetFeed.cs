/*
 * Settable set of three asset feed lists: all assets, expired assets and scrapped assets.
 */
namespace PribeVio.TESSALink.Model.Dashboard
{
    public interface IAssetFeed
    {
        AssetFeedItem[] Assets { get; set; }
        AssetFeedItem[] ExpiredAssets { get; set; }
        AssetFeedItem[] ScrappedAssets { get; set; }
    }
}
