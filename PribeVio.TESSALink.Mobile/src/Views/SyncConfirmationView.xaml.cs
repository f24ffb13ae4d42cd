/*
 * Confirmation page whose XAML bindings resolve against the injected SyncConfirmationViewModel,
 * set after InitializeComponent.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using Xamarin.Forms;

    public partial class SyncConfirmationView : ContentPage
    {
        public SyncConfirmationView(SyncConfirmationViewModel viewModel)
        {
            InitializeComponent();

            this.BindingContext = viewModel;
        }
    }
}
