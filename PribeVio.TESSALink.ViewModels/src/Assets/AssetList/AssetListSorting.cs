/*
 * Pairs an asset list sorting option with its translated display text.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.AssetList
{
    public class AssetListSorting
    {
        public AssetListSortingOptions Option { get; set; }

        public string TranslatedOption { get; set; }
    }
}
