namespace PribeVio.TESSALink.ViewModels.Readers
{
    /// <summary>
    /// Reader settings screen (barcode, NFC, RFID); resolved as ReadersViewModel.
    /// </summary>
    public interface IReadersViewModel
    {
    }
}
