/*
 * Builds the page from its XAML and, when given a SyncViewModel, binds the page's controls to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PribeVio.TESSALink.ViewModels;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class SyncView : ContentPage
    {
        public SyncView(SyncViewModel viewModel)
        {
            InitializeComponent();

            // Assigned after InitializeComponent so the controls built from XAML exist and inherit
            // this context.
            BindingContext = viewModel;
        }

        public SyncView()
        {
            InitializeComponent();
        }
    }
}
