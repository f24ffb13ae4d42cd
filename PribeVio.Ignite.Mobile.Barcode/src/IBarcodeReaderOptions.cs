namespace PribeVio.Ignite.Mobile.Barcode
{
    /// <summary>
    /// Settings of a barcode reader; implemented by <see cref="BarcodeReaderOptions"/>.
    /// </summary>
    public interface IBarcodeReaderOptions
    {
    }
}
