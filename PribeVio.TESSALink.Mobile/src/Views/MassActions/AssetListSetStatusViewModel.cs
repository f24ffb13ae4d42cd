/*
 * Drives the mass action that gives a set of assets one status. Load pulls the ids out of its
 * first argument and keeps any job and job task passed after it. The page offers every
 * AssetStatusType value and binds the choice to SelectedStatus. ConfirmCommand builds one status
 * record and sends it, through the background processing service, as a single property edit for
 * all ids. CancelCommand only goes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views.MassActions {
    /// <summary>
    /// Sets one status on every chosen asset at once. From the task registry it also receives the job and the job task the assets belong to.
    /// </summary>
    public class AssetListSetStatusViewModel : DomainObject, IViewModel {

        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        public AssetListSetStatusViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            ConfirmCommand = new AsyncCommand(OnConfirm);
            CancelCommand = new AsyncCommand(OnCancel);
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);
        }

        public string[] AssetIds { get; set; }

        public IAsyncCommand CancelCommand { get; set; }

        public IAsyncCommand ConfirmCommand { get; set; }

        public bool IsValid { get; set; } = false;

        string _message;

        public string Message {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        async Task OnCancel() {
            await _backgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Get-only and filled at construction with every enum value in declaration order.
        /// </summary>
        public ObservableCollection<AssetStatusType> Statuses { get; } = new ObservableCollection<AssetStatusType>((AssetStatusType[])Enum.GetValues(typeof(AssetStatusType)));

        /// <summary>
        /// Nullable so that no status is chosen until the user picks one; OnConfirm relies on that
        /// null.
        /// </summary>
        AssetStatusType? _selectedStatus;

        public AssetStatusType? SelectedStatus {
            get => _selectedStatus;
            set => SetProperty(ref _selectedStatus, value);
        }

        public object Job { get; set; }

        public object JobTask { get; set; }

        /// <summary>
        /// values[0] is the chosen assets (asset projections from the asset list, assets from the
        /// task registry); the registry adds the job and the job task.
        /// </summary>
        public async Task Load(params object[] values) {
            // Load needs at least one value. A first value that is not enumerable yields no assets
            // rather than an error.
            var assets = (values[0] as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
            // Only items implementing IAggregateRoot count, so two assets plus one stray object
            // give AssetIds a length of 2.
            AssetIds = assets.OfType<IAggregateRoot>().Select(x => x.Id).ToArray();
            // Job and JobTask stay null when fewer values are passed.
            Job = values.Length > 1 ? values[1] : null;
            JobTask = values.Length > 2 ? values[2] : null;
            Message = $"{App.TranslationService.Translate("SetStatusOf")} {AssetIds.Length} {App.TranslationService.Translate("Asset")}(s)";
        }

        async Task OnConfirm() {
            // If no status is picked, the user gets a warning and no edit is sent.
            if (SelectedStatus == null) {
                await App.AlertService.ShowMessage("Warning", "Please select a status.");
                return;
            }
            if (AssetIds != null && AssetIds.Any()) {
                // The status carries the UTC time of the confirm and the user's name, and the same
                // record goes to every asset.
                var status = new AssetStatus { Status = SelectedStatus, Date = DateTime.UtcNow, UpdatedBy = _currentUser.Name };
                await _backgroundProcessingService.Run(async () => {
                    await _assetDomainService.EditProperties(_currentUser.TenantId, new BasicAssetProperties() { Status = status }, AssetIds, false);
                }, true);
            }
        }
    }
}
