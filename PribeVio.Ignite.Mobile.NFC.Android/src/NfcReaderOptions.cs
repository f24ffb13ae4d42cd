/*
 * Holds the popup texts and image path that the reader view model copies once, when it is
 * constructed.
 */
using PribeVio.Ignite.Mobile.NFC;

namespace PribeVio.Ignite.Mobile.NFC.Android
{
    public class NfcReaderOptions
    {
        public string CancelButtonText { get; set; }

        public string ImageSource { get; set; }

        public string TitleText { get; set; }
    }
}
