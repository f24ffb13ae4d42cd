/*
 * Two-value enum; None comes first, so it is the default value.
 */
namespace PribeVio.TESSALink.ViewModels.AssetLists
{
    public enum AssetListsActions
    {
        None,
        Load
    }
}
