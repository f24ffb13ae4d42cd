using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm
{
    /// <summary>
    ///     Save and Fill Form View Model.
    /// </summary>
    public class SaveAndFillFormViewModel : ViewModel, ISaveAndFillFormViewModel
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Holds the asset the form is filled for; set through Load and raised as a property
        /// change.
        /// </summary>
        private Model.Assets.Asset _data;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SaveAndFillFormViewModel" /> class.
        /// </summary>
        /// <param name="currentUser">ICurrentUser.</param>
        /// <param name="navigationService">INavigationService.</param>
        public SaveAndFillFormViewModel(ICurrentUser currentUser, INavigationService navigationService)
            : base(currentUser)
        {
            // A missing navigation service fails at construction instead of on the first Save or
            // Cancel.
            _navigationService = navigationService ?? throw new TESSALinkException("navigationService");

            SaveCommand = new RelayCommand(OnSave);
            CancelCommand = new RelayCommand(OnCancel);
        }

        /// <summary>
        ///     Gets or sets the asset schedule to fill form.
        /// </summary>
        public AssetSchedule AssetSchedule { get; set; }

        /// <summary>
        ///     Gets or sets the cancel command.
        /// </summary>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        ///     Gets or sets the asset.
        /// </summary>
        public Model.Assets.Asset Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        /// <summary>
        ///     Gets or sets the value when is multiple.
        /// </summary>
        public bool IsMultiple { get; set; }

        /// <summary>
        ///     Gets or sets the save command.
        /// </summary>
        public RelayCommand SaveCommand { get; set; }

        /// <summary>
        ///     Event triggered when form is completed.
        /// </summary>
        public event System.Action<AssetSchedule> Completed = e => { };

        /// <summary>
        ///     Event triggered when form is completed to multiple assets.
        /// </summary>
        public event System.Action<AssetSchedule> MultipleCompleted = e => { };

        /// <summary>
        ///     Load the asset.
        /// </summary>
        /// <param name="asset">Asset.</param>
        public void Load(Model.Assets.Asset asset)
        {
            Data = asset;
        }

        /// <summary>
        ///     Set the asset schedule.
        /// </summary>
        /// <param name="assetSchedule">AssetSchedule.</param>
        public void SetAssetSchedule(AssetSchedule assetSchedule)
        {
            AssetSchedule = assetSchedule;
        }

        private void OnCancel()
        {
            _navigationService.GoBack();
        }

        /// <summary>
        /// Save raises exactly one of the two events, chosen by IsMultiple, and passes the current
        /// AssetSchedule even when SetAssetSchedule was never called, so handlers may receive null.
        /// </summary>
        private async void OnSave()
        {
            if (IsMultiple)
            {
                MultipleCompleted(AssetSchedule);
            }
            else
            {
                Completed(AssetSchedule);
            }

            // Navigation back happens after the event handlers return, so a handler that itself
            // navigates runs while this modal is still on top.
            await _navigationService.GoBack();
        }
    }
}
