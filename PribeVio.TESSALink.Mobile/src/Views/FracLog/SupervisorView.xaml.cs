/*
 * Hosts the supervisor screen bound to a SupervisorViewModel. Its two handlers act on the app
 * Shell: one pops to the root page without animation and the other opens the flyout menu. Both do
 * nothing when the main page is not a Shell.
 */
using System;
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupervisorView : ExtendedContentPage
    {
        public SupervisorView(SupervisorViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        #region Events
        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
           
        }
        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
        #endregion
    }
}
