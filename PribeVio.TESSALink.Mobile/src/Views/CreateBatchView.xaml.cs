/*
 * Shows the batch-creation screen: the constructor binds the given view model, and the handlers
 * either return to the root page or open the shell flyout menu. Going home asks for confirmation
 * first when the view model reports unsaved changes.
 */
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CreateBatchView : ExtendedContentPage
    {
        public CreateBatchView(CreateBatchViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.GoBackCommand;
            // This is subscribed once in the constructor, so the layout is forced on every
            // appearance, not only the first.
            this.Appearing += CreateBatchView_Appearing;
        }

        void CreateBatchView_Appearing(object sender, System.EventArgs e)
        {
            this.actionBar.ForceLayout();
        }

        async void NavigateHome(System.Object sender, System.EventArgs e)
        {
            var shell = Application.Current.MainPage as Shell;
            // Nothing happens unless the main page is a Shell and the binding context is a
            // CreateBatchViewModel.
            if (shell != null)
            {
                var viewModel = this.BindingContext as CreateBatchViewModel;
                if (viewModel != null)
                {
                    // Unsaved changes need a yes answer before leaving; a no keeps the page and
                    // its edits.
                    if (viewModel.GetIsDirty())
                    {
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        {
                            await shell.Navigation.PopToRootAsync(false);
                        }
                    }
                    else
                        await shell.Navigation.PopToRootAsync(false);
                }
            }
        }

        void ShowMenu(System.Object sender, System.EventArgs e)
        {
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
