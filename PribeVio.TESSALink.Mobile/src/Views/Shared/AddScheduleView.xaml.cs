/*
 * Code-behind for the add-schedule page, bound to the view model passed to its constructor. Its
 * handlers open the Shell flyout menu or return to the root page without animation. When the view
 * model reports unsaved changes, it first asks whether to discard them.
 */
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddScheduleView : ExtendedContentPage
    {
        public AddScheduleView(AddScheduleViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        private async void NavigateHome(object sender, System.EventArgs e)
        {
            // Nothing happens unless the main page is a Shell and the binding context is an
            // AddScheduleViewModel.
            if (!(Application.Current.MainPage is Shell shell))
            {
                return;
            }

            if (!(BindingContext is AddScheduleViewModel viewModel))
            {
                return;
            }

            if (viewModel.GetIsDirty())
            {
                if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                {
                    await shell.Navigation.PopToRootAsync(false);
                }
            }
            else
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, System.EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
