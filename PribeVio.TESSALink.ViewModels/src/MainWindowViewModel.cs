/*
 * Main window view model that switches its displayed child between a busy screen and the main
 * contents. Load shows the busy view model, and the login view model's LoginSuccessful event swaps
 * in the main contents. Logout requests from the main contents are raised again as this class's
 * own LogoutRequested event.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.MainContents;
using System;

namespace PribeVio.TESSALink.ViewModels
{
    public class MainWindowViewModel : ViewModel, IMainWindowViewModel
    {
        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check even when nobody has
        /// subscribed.
        /// </summary>
        public event Action LogoutRequested = delegate { };

        public MainWindowViewModel(ICurrentUser currentUser, ILoginViewModel loginViewModel, IBusyViewModel busyViewModel, IMainContentsViewModel mainContentsViewModel) : base(currentUser)
        {
            _busyViewModel = busyViewModel ?? throw new TESSALinkException("busyViewModel");
            // The injected interfaces must be the concrete LoginViewModel and
            // MainContentsViewModel types; any other implementation makes the as-cast null and
            // throws ArgumentNullException.
            LoginViewModel = loginViewModel as LoginViewModel ?? throw new ArgumentNullException("loginViewModel");
            LoginViewModel.LoginSuccessful += _loginViewModel_LoginSuccessful;

            MainContentsViewModel = mainContentsViewModel as MainContentsViewModel ?? throw new ArgumentNullException("mainContentsViewModel");
            MainContentsViewModel.LogoutRequested += MainContentsViewModel_LogoutRequested;
        }

        private void MainContentsViewModel_LogoutRequested()
        {
            LogoutRequested();
        }

        public LoginViewModel LoginViewModel { get; set; }
        public MainContentsViewModel MainContentsViewModel { get; set; }

        ViewModel _currentViewModel;
        readonly IBusyViewModel _busyViewModel;

        public ViewModel CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                SetProperty(ref _currentViewModel, value);
            }
        }

        public override void Load()
        {
            // The cast needs the injected busy view model to be a BusyViewModel, otherwise it
            // throws InvalidCastException.
            CurrentViewModel = (BusyViewModel)_busyViewModel;
        }

        private void _loginViewModel_LoginSuccessful(object obj)
        {
            CurrentViewModel = MainContentsViewModel;
        }
    }
}
