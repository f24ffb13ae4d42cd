using PribeVio.Ignite.Logging;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.TESSALink.Barcodes;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.NFC;
using PribeVio.TESSALink.Model.Services;
using Syncfusion.Buttons.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static PribeVio.TESSALink.Mobile.DataFiller;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetDetailView : BasePage
    { }
}
