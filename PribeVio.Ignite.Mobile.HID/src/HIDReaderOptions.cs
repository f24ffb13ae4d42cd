namespace PribeVio.Ignite.Mobile.HID
{
    /// <summary>
    /// Wedge Reader options class.
    /// </summary>
    public class HIDReaderOptions
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }
    }
}
