using System;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// AboutView constructor initialization.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AboutView : ExtendedContentPage
    {
        public AboutView(AboutViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
         }

        /// <summary>
        /// Logout_Clicked is a event to Logout from the screen.
        /// </summary>
        private async void Logout_Clicked(object sender, EventArgs e)
        {
            // Replaces the whole main page with the login view instead of pushing it, so the
            // current navigation stack is dropped.
            await App.BackgroundProcessingService.SwitchMainPage<LoginView>();
        }

        /// <summary>
        /// NavigateHome is a eventHandler which pops to the root page if Shell based navigation is used.
        /// </summary>
        private async void NavigateHome(object sender, EventArgs e)
        {
            // Does nothing when the main page is not a Shell.
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        /// <summary>
        /// ShowMenu method displays the Menu if Shell based navigation is enabled.
        /// </summary>
        private void ShowMenu(object sender, EventArgs e)
        {
            Shell shell = Application.Current.MainPage as Shell;
            if (shell != null)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }

    /// <summary>
    /// AboutViewModel class is Implemented from DomainObject.
    /// </summary>
    public class AboutViewModel : DomainObject, Mobile.ViewModels.IViewModel
    {
        private readonly IApplicationInformation _applicationInformation;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;

        public AboutViewModel(IApplicationInformation applicationInformation, ICurrentUser currentUser, ICurrentSessionService currentSessionService)
        {
            // Only applicationInformation is checked here. The user and session are not checked;
            // ApplicationType and ApplicationMode throw if they were passed null.
            _applicationInformation = applicationInformation ?? throw new TESSALinkException(nameof(applicationInformation));
            _currentUser = currentUser;
            _currentSessionService = currentSessionService;
        }

        /// <summary>
        /// AllRightsReserved Property is used to hold the copyright text.
        /// </summary>
        public string AllRightsReserved { get => "2020-2021&copy; TorriZa LP. All rights reserved."; }

        /// <summary>
        /// ApplicationMode Property is used to hold the application mode.
        /// </summary>
        public string ApplicationMode => _currentSessionService.CurrentApplicationMode.Mode.ToString();

        /// <summary>
        /// ApplicationType Property is used to hold the application type.
        /// </summary>
        public string ApplicationType
        {
            get
            {
                // IsGovUser chooses the label; every other user is reported as "Regular".
                if(_currentUser.IsGovUser)
                {
                    return "Government";
                }
                else
                {
                    return "Regular";
                }
            }
        }

        /// <summary>
        /// Environment Property is used to hold the current Environment value.
        /// </summary>
        public string Environment => App.MobileAppOptions.Environment;

        public bool IsValid { get; set; }

        /// <summary>
        /// OperatingSystemVersion Property is used to hold the current OS version value.
        /// </summary>
        public string OperatingSystemVersion { get => _applicationInformation.OperatingSystemVersion; }

        /// <summary>
        /// SectionTitle property is used to hold the About SectionTitle.
        /// </summary>
        public string SectionTitle => "About TorriZa CertNet&trade; Mobile"; 

        /// <summary>
        /// Version Property is used to hold the current version value.
        /// </summary>
        public string Version { get => _applicationInformation.Version + " ("+ _applicationInformation.Build + ")"; }

        /// <summary>
        /// Load is the load method of AboutViewModel; this view has no data to load.
        /// </summary>
        public async Task Load(params object[] values)
        {
        }
    }
}
