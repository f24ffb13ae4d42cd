/*
 * Four-value enum; None comes first, so it is the default value.
 */
namespace PribeVio.TESSALink.ViewModels.Forms.FormList
{
    public enum FormListActions
    {
        None,
        LoadDependentRecords,
        ScanningBarcode,
        ScanningChip
    }
}
