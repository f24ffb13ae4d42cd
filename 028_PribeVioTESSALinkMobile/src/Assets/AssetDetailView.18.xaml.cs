using Syncfusion.SfListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels;
using Syncfusion.XForms.TabView;
using PribeVio.Ignite.ViewModels.Interfaces;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetDetailView : BasePage
    {

    }
}
