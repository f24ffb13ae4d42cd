using System.Threading.Tasks;

namespace PribeVio.Ignite.Mobile.NFC
{
    /// <summary>
    /// Reads NFC tags with the device's own antenna.
    /// </summary>
    public interface INfcReaderService
    {
        /// <summary>
        /// Shows the reader popup and completes with the tag read (one upper-cased value), or empty when NFC cannot be used.
        /// </summary>
        Task<string[]> Read();
    }
}
