/*
 * Load is listed first, so default(MyAssetListActions) is Load, not None.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.MyAssetList
{
    public enum MyAssetListActions
    {
        Load,
        None        
    }
}
