using System.Threading.Tasks;

namespace PribeVio.Ignite.Mobile.HID
{
    /// <summary>
    /// Reads chip ids from a HID (keyboard wedge) reader.
    /// </summary>
    public interface IHIDReaderService
    {
        /// <summary>
        /// Shows the reader popup and completes with the chip ids read, one per line of input.
        /// </summary>
        Task<string[]> Read();
    }
}
