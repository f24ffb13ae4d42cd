/*
 * Ten-value enum. None comes first, so a default or zero-initialised field reads as None.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public enum AssetDetailsActions
    {
        None,
        CreateNew,
        ViewExisting,
        TakingPicture,
        ScanningBarcode,
        ScanningChip,
        TransferringAsset,
        CreateNewFromTemplate,
        FillingForm,
        ViewingReport
    }
}
