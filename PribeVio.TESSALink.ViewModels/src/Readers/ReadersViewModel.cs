/*
 * Backs a screen that lists tag readers and lets the user pick, connect, disconnect and set the
 * power level of one of them. Commands built in the constructor route UI actions to handlers that
 * act on the reader held in _selectedTagReaders, which SelectedTagReader exposes with change
 * notification. OnConnect and OnSelectDevice both show a loading popup before the connect attempt
 * and hide it afterwards, and both report a failed connect as a translated error alert. Refreshing
 * and a successful selection are not handled here; they are announced through the OnRefreshReaders
 * and OnTagReaderSelected events for other code to act on.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PribeVio.TESSALink.ViewModels.Readers
{
    public class ReadersViewModel : ViewModel, IReadersViewModel
    {
        ObservableCollection<ITagReader> _tagReaders;
        ITagReader _selectedTagReaders;

        readonly IAlertService _alertService;
        readonly INavigationService _navigationService;
        readonly ILoadingService _loadingService;
        readonly ITranslationService _translationService;

        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action OnRefreshReaders = () => { };
        public event Action<ITagReader> OnTagReaderSelected = (tagReader) => { };

        public RelayCommand RefreshCommand { get; set; }

        bool _isRefreshing;

        /// <summary>
        /// Each service argument is required: a null one throws TESSALinkException with the
        /// parameter's name before any command is created.
        /// </summary>
        public ReadersViewModel(IAlertService alertService, INavigationService navigationService, ICurrentUser currentUser, ILoadingService loadingService, ITranslationService translationService) : base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            CloseCommand = new RelayCommand(OnClose);
            ListAvailableDevicesCommand = new RelayCommand(OnListAvailableDevices);
            ConnectCommand = new RelayCommand(OnConnect);
            DisconnectCommand = new RelayCommand(OnDisconnect);
            SelectDeviceCommand = new RelayCommand<ITagReader>(OnSelectDevice);
            SetPowerLevelCommand = new RelayCommand<int>(OnSetPowerLevel);
            RefreshCommand = new RelayCommand(OnRefresh);
        }

        /// <summary>
        /// Only sets the flag and raises OnRefreshReaders; reloading TagReaders is left to the
        /// event's subscribers.
        /// </summary>
        private void OnRefresh()
        {
            _isRefreshing = true;
            OnRefreshReaders();
        }

        public async void OnClose()
        {
            await _navigationService.GoBack();
        }

        public ObservableCollection<ITagReader> TagReaders
        {
            get => _tagReaders;
            set => SetProperty(ref _tagReaders, value);
        }

        public ITagReader SelectedTagReader
        {
            get => _selectedTagReaders;
            // Goes through SetProperty so bindings see the change, while the handlers below read
            // the backing field directly and so act on the same reader.
            set => SetProperty(ref _selectedTagReaders, value);
        }

        public RelayCommand CloseCommand { get; protected set; }
        public RelayCommand ListAvailableDevicesCommand { get; protected set; }
        public RelayCommand ConnectCommand { get; protected set; }
        public RelayCommand DisconnectCommand { get; protected set; }
        public RelayCommand<ITagReader> SelectDeviceCommand { get; protected set; }
        public RelayCommand<int> SetPowerLevelCommand { get; protected set; }

        public async void OnListAvailableDevices()
        {
        }

        public async void OnConnect()
        {
            // Does nothing when no reader is selected; otherwise the error alert is awaited before
            // the popup is hidden, so the alert appears while the popup is still up.
            if (_selectedTagReaders != null)
            {
                await _loadingService.ShowLoadingPopup();
                if (!await _selectedTagReaders.Connect())
                    await _alertService.ShowError(_translationService.Translate("UnableToConnectToReaderDevice"));
                await _loadingService.HideLoadingPopup();
            }
        }

        public void OnDisconnect()
        {
            if (_selectedTagReaders != null)
            {
                // Unlike connecting, this shows no loading popup and reports no error.
                _selectedTagReaders.Disconnect();
            }
        }

        public async void OnSelectDevice(ITagReader tagReader)
        {
            await _loadingService.ShowLoadingPopup();

            // Disconnects every listed reader, including the one about to be selected, before
            // connecting the new choice; the null and Any checks skip this when no list has been
            // loaded.
            if (TagReaders != null && TagReaders.Any())
                TagReaders.ToList().ForEach(x => x.Disconnect());

            // Set through the property so bindings update before the connect attempt, which then
            // reads the backing field, now holding tagReader.
            SelectedTagReader = tagReader;
            if (!await _selectedTagReaders.Connect())
            {
                await _alertService.ShowError(_translationService.Translate("UnableToConnectToReaderDevice"));
            }
            else
            {
                // Subscribers hear of the selection only after a successful connect; on failure
                // the reader stays selected but no event is raised.
                OnTagReaderSelected(SelectedTagReader);
            }

            await _loadingService.HideLoadingPopup();
        }            

        public void OnSetPowerLevel(int powerLevel)
        {
            if (_selectedTagReaders != null)
            {
                // The power level is passed through without range checks.
                _selectedTagReaders.SetPowerLevel(powerLevel);
            }
        }
    }
}
