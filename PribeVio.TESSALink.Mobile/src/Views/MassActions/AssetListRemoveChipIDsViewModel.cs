/*
 * Drives the mass action that strips the chip ids from a set of assets. Load takes the ids and
 * builds a confirmation question. ConfirmCommand then asks the asset service, inside the
 * background processing service's Run, to remove the chip ids of all those assets in one call for
 * the current tenant. Nothing has to be picked, so confirming goes straight to the removal.
 * CancelCommand only asks that service to go back.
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
    /// Removes every RFID chip id from every chosen asset at once.
    /// </summary>
    public class AssetListRemoveChipIDsViewModel : DomainObject, IViewModel {

        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        public AssetListRemoveChipIDsViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) {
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
        /// The asset ids arrive as the params array itself (a string array).
        /// </summary>
        public async Task Load(params object[] values) {
            // Load must receive a string[] passed as the params array itself, or this cast throws.
            AssetIds = (string[])values;
            // With five ids the question reads the translated RemoveChipIdsFrom text, 5, the
            // translated Asset text and (s)?.
            Message = $"{App.TranslationService.Translate("RemoveChipIdsFrom")} {AssetIds.Length} {App.TranslationService.Translate("Asset")}(s)?";
        }

        async Task OnConfirm() {
            // Null or empty ids send nothing.
            if (AssetIds != null && AssetIds.Any()) {
                await _backgroundProcessingService.Run(async () => {
                    // The tenant is read from the current user when the work runs, not when the
                    // command was created.
                    await _assetDomainService.RemoveChipIds(_currentUser.TenantId, AssetIds);
                }, true);
            }
        }
    }
}
