using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.NFC
{
    /// <summary>
    /// Bound by the NFC reader popup: its title, picture and cancel button text.
    /// </summary>
    public interface INfcReaderViewModel
    {
        string CancelButtonText { get; set; }

        ImageSource ImageSource { get; set; }

        string TitleText { get; set; }
    }
}
