/*
 * Code-behind for a page that receives its view model through the constructor and sets it as the
 * binding context, which the home handler later reads to check for unsaved edits. One handler
 * returns to the root page, first asking whether to discard changes when the view model is dirty.
 * The other handler opens the Shell flyout menu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetFormDetailsPassFailView : Components.ExtendedContentPage
    {

        public AssetFormDetailsPassFailView(AssetFormDetailsPassFailViewModel assetFormDetailsPassFailViewModel)
        {
            InitializeComponent();
            BindingContext = assetFormDetailsPassFailViewModel;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                if (BindingContext is AssetFormDetailsPassFailViewModel viewModel)
                {
                    // Unsaved edits trigger a yes/no prompt, and answering no leaves the page
                    // where it is.
                    if (viewModel.IsDirty)
                    {
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        {
                            await shell.Navigation.PopToRootAsync(animated:false);
                        }
                    }
                    else
                    {
                        await shell.Navigation.PopToRootAsync(animated:false);
                    }
                }
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
