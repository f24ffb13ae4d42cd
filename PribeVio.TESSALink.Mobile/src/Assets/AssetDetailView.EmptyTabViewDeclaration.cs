using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels;
using Syncfusion.XForms.TabView;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.Mobile.Assets
{
    public partial class AssetDetailView : BasePage
    {

    }
}
