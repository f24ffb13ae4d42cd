namespace PribeVio.Ignite.Mobile.HID
{
    /// <summary>
    /// Bound by the popup; Message fills its title label.
    /// </summary>
    public interface IHIDReaderViewModel
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        string Message { get; set; }
    }
}
