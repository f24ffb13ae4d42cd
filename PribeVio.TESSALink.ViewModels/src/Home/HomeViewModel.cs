/*
 * Exposes the home screen's commands and reports one usage telemetry event each time an instance
 * is built. Every command is bound to a private handler that only raises an event: CreateNewAsset,
 * ViewAssetLists and ViewMyAssetLists take no argument, and both the view-assets and navigate
 * commands raise Navigate with "asset". Whatever subscribes to these events performs the actual
 * navigation. CanBrowseAsset and CanCreateAsset ask the base class's HasPermission for their
 * privileges.
 */
using System;
using System.Collections.Generic;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.ViewModels.Home
{
    public class HomeViewModel : ViewModel, IHomeViewModel
    {
        public HomeViewModel(
            ICurrentUser currentUser,
            ICurrentSessionService currentSessionService,
            IInstrumentation instrumentation) : base(currentUser)
        {
            CreateNewAssetCommand = new RelayCommand(OnCreateNewAsset);
            ViewAssetsCommand = new RelayCommand(OnViewAssets);
            ViewMyAssetListsCommand = new RelayCommand(OnViewMyAssetLists);
            ViewAssetListsCommand = new RelayCommand(OnViewAssetLists);
            NavigateCommand = new RelayCommand(OnNavigate);

            // Every construction sends this event with a count metric of 1. The tenant name
            // requires currentUser to be a CurrentUser instance; any other ICurrentUser
            // implementation makes the cast throw.
            instrumentation.TrackEvent(
                "Mobile App Use",
                new Dictionary<string, string>()
                {
                    { "Mobile Version", "1.0" },
                    { "Authentication Provider Id", currentUser.AuthenticationProviderId },
                    { "Email", currentUser.Email },
                    { "Tenant Id", currentUser.TenantId },
                    { "Connection Mode", currentSessionService.CurrentApplicationMode.Mode.ToString()},
                    { "Tenant Name", ((CurrentUser)currentUser).TenantName }
                },
                new Dictionary<string, double>()
                {
                    { "Mobile App Use Count", 1 }
                });
        }

        /// <summary>
        /// Each event starts with an empty delegate, so the handlers can raise it with no
        /// subscribers.
        /// </summary>
        public event Action CreateNewAsset = delegate { };
        public event Action<string> Navigate = delegate { };
        public event Action ViewAssetLists = delegate { };
        public event Action ViewMyAssetLists = delegate { };
        public bool CanBrowseAsset => HasPermission("browse:asset");
        public bool CanCreateAsset => HasPermission("create:asset");
        public RelayCommand CreateNewAssetCommand { get; protected set; }
        public RelayCommand NavigateCommand { get; set; }
        public RelayCommand ViewAssetListsCommand { get; protected set; }
        public RelayCommand ViewAssetsCommand { get; protected set; }
        public RelayCommand ViewMyAssetListsCommand { get; protected set; }
        private void OnCreateNewAsset() => CreateNewAsset();
        /// <summary>
        /// OnNavigate and OnViewAssets raise the same Navigate("asset") event.
        /// </summary>
        private void OnNavigate() => Navigate("asset");
        private void OnViewAssetLists() => ViewAssetLists();
        private void OnViewAssets() => Navigate("asset");
        private void OnViewMyAssetLists() => ViewMyAssetLists();
    }
}
