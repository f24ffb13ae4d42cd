using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
    /// <summary>
    /// Starts a form or a workflow from a template for one asset or, as a mass action, for every
    /// chosen asset.
    /// </summary>
    public partial class FillFormView : ExtendedContentPage
    {
        public FillFormView(FillFormViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.CancelCommand;
        }

        /// <summary>
        /// Switching between form and workflow templates, or typing, refilters the list.
        /// </summary>
        private void Filter_Changed(object sender, System.EventArgs e)
        {
            (BindingContext as FillFormViewModel)?.FilterItems();
        }

        private async void NavigateHome(object sender, System.EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }
    }
}
