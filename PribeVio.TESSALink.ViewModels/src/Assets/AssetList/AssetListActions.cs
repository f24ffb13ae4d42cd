/*
 * Four-value enum; None comes first, so it is the default value.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.AssetList
{
    public enum AssetListActions
    {
        None,
        LoadDependentRecords,
        ScanningBarcode,
        ScanningChip
    }
}
