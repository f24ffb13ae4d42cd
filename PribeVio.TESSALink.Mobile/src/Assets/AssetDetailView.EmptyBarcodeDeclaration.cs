using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.TESSALink.Mobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    { }
}
