/*
 * Page whose XAML bindings resolve against the injected SyncOfflineDataViewModel, assigned after
 * InitializeComponent builds the view.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using Xamarin.Forms;

    public partial class SyncOfflineDataView : ContentPage
    {
        public SyncOfflineDataView(SyncOfflineDataViewModel viewModel)
        {
            InitializeComponent();

            this.BindingContext = viewModel;
        }
    }
}
