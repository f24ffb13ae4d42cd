using System.Threading.Tasks;

namespace PribeVio.Ignite.Mobile.Barcode
{
    /// <summary>
    /// Reads one barcode with the device camera.
    /// </summary>
    public interface IBarcodeReaderService
    {
        /// <summary>
        /// Shows the scanner and completes with the text of the first barcode read.
        /// </summary>
        Task<string> Read();
    }
}
