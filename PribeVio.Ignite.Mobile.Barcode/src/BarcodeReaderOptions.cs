/*
 * Holds the settings a barcode reader reads when it builds and shows its scanner page: bar colors,
 * title, close button text, flash button, one optional format, and modal display, which defaults
 * to on.
 */
using PribeVio.Ignite.Mobile.Barcode;

using Xamarin.Forms;

using ZXing;

namespace PribeVio.Ignite.Mobile.Barcode
{
    public class BarcodeReaderOptions : IBarcodeReaderOptions
    {
        public Color BarBackgroundColor { get; set; }
        public BarcodeFormat? BarcodeType { get; set; }
        public Color BarTextColor { get; set; }
        public string DismissButtonText { get; set; }
        public bool ShowAsModalPage { get; set; } = true;
        public bool ShowFlashButton { get; set; }
        public string Title { get; set; }
    }
}
