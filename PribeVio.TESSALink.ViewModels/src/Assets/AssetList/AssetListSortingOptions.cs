/*
 * AssetNumber comes first, so it is this enum's default value, not a "none" state.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.AssetList
{
    public enum AssetListSortingOptions
    {
        AssetNumber,
        SerialNumber,
        CreatedDate,
        NextFormDueDate
    }
}
