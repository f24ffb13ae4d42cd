/*
 * View model for the shell. Going back forwards to the current page's own back command on the main
 * thread. Logging out closes the flyout, clears the user and swaps the main page for the login
 * options.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.ViewModels;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class ShellViewModel : DomainObject, IViewModel
    {
        private ICurrentUser _currentUser;

        public IAsyncCommand GoBackCommand { get; set; }

        public bool IsValid => true;
        public System.Windows.Input.ICommand LogOutCommand { get; set; }
        public async Task Load(params object[] values) { }

        public ShellViewModel(ICurrentUser currentUser)
        {
            this._currentUser = currentUser;

            this.GoBackCommand = new AsyncCommand(OnGoBack);
            this.LogOutCommand = new AsyncCommand(OnLogOut);
        }

        private void HideMenu()
        {
            // Does nothing when the main page is not a Shell.
            Shell shell = Application.Current.MainPage as Shell;
            if (shell != null)
                shell.FlyoutIsPresented = false;
        }

        private async Task OnGoBack()
        {
            // The work is only queued here, so the returned task completes before the page's
            // GoBackCommand runs.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Any ExtendedContentPage, however deep its subclass, runs its own GoBackCommand.
                if (Shell.Current.CurrentPage is Components.ExtendedContentPage)
                {
                    if (((Components.ExtendedContentPage)Shell.Current.CurrentPage)?.GoBackCommand != null)
                    {
                        ((Components.ExtendedContentPage)Shell.Current.CurrentPage)?.GoBackCommand.Execute(null);
                    }
                }
            });
        }

        private async Task OnLogOut()
        {
            // The flyout is closed first so it is not left open while the login options page
            // replaces the main page.
            HideMenu();
            (_currentUser as CurrentUser).Clear();
            await App.BackgroundProcessingService.SwitchMainPage<LoginOptionsView>();
        }

    }
}
