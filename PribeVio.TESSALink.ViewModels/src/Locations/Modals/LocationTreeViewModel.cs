/*
 * Backs a modal that shows a tree of location nodes (Data) and tracks the chosen node
 * (SelectedLocation), both set from outside with change notification through SetProperty.
 * LocationDetailCommand raises ViewLocationDetails with the selected node's Location and then
 * navigates back. CancelCommand only navigates back.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Locations.Modals {
    public class LocationTreeViewModel : ViewModel, ILocationTreeViewModel {
        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly INavigationService _navigationService;
        private ObservableCollection<LocationNode> _data;
        private LocationNode _selectedLocation;

        public LocationTreeViewModel(ICurrentUser currentUser, IAlertService alertService, ICurrentSessionService currentSessionService, IExceptionHandlerService exceptionHandlerService, INavigationService navigationService, IDomainServiceProxy domainServiceProxy) : base(currentUser) {
            // Each injected service is checked in turn, and a null one throws TESSALinkException
            // carrying that parameter's name.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            CancelCommand = new RelayCommand(OnCancel);
            LocationDetailCommand = new RelayCommand(GoToDetails);
        }

        public RelayCommand CancelCommand { get; protected set; }

        public ObservableCollection<LocationNode> Data {
            get => _data;
            set => SetProperty(ref _data, value, nameof(Data));
        }

        public RelayCommand LocationDetailCommand { get; protected set; }

        public LocationNode SelectedLocation {
            get => _selectedLocation;
            set => SetProperty(ref _selectedLocation, value, nameof(SelectedLocation));
        }

        /// <summary>
        /// The empty default handler lets the event be raised even when nobody has subscribed.
        /// </summary>
        public event Action<Location> ViewLocationDetails = e => { };

        /// <summary>
        /// Expects SelectedLocation to hold a node; the explicit cast throws InvalidCastException
        /// if the node's Location is not a Location.
        /// </summary>
        private async void GoToDetails() {
            // Subscribers are notified before GoBack runs, so they get the location while this
            // modal is still open.
            ViewLocationDetails((Location)SelectedLocation.Location);
            await _navigationService.GoBack();
        }

        private async void OnCancel() {
            await _navigationService.GoBack();
        }
    }
}
