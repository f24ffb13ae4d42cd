/*
 * Collects a new asset number and asks the asset domain service to clone the loaded Asset under
 * it. Load supplies the source asset and Validate requires the number. OnClone runs the service
 * call through the background processing service, then navigates to the clone's details only when
 * the call returned one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetCloneViewModel : DomainObject, IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private Asset _model;
        private string _newAssetNumber;
        private System.Collections.ObjectModel.ObservableCollection<IdNameValueObject> _validationErrors = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject>();

        public AssetCloneViewModel(ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy)
        {
            // The session's connected-services setting decides which proxy of the asset service is
            // used.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());

            ConfirmCommand = new AsyncCommand(OnClone);
            ClearCommand = new AsyncCommand(OnClear);
            CancelCommand = new AsyncCommand(OnCancel);
        }

        public IAsyncCommand CancelCommand { get; set; }
        public IAsyncCommand ClearCommand { get; set; }
        public IAsyncCommand ConfirmCommand { get; set; }

        public bool IsValid { get; set; }

        public Asset Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public string NewAssetNumber
        {
            get { return _newAssetNumber; }
            set { SetProperty(ref _newAssetNumber, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<IdNameValueObject> ValidationErrors
        {
            get { return _validationErrors; }
            set { SetProperty(ref _validationErrors, value); }
        }

        /// <summary>
        /// Accepts exactly one argument; any other count leaves Model unchanged, and a non-Asset
        /// argument throws on the cast.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any() && values.Length == 1)
            {
                Model = (Asset)values[0];
            }
        }

        /// <summary>
        /// Replaces ValidationErrors with a fresh collection, so a previous error disappears once a
        /// number is entered.
        /// </summary>
        public bool Validate()
        {
            var validationErrors = new System.Collections.ObjectModel.ObservableCollection<IdNameValueObject>();

            if (string.IsNullOrEmpty(NewAssetNumber))
            {
                validationErrors.Add(IdNameValueObject.CreateNew("AssetNumber", "The Asset Number field is required."));
            }

            ValidationErrors = validationErrors;

            return IsValid = !validationErrors.Any();
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnClear()
        {
            // Only the number is reset; ValidationErrors keeps whatever the last Validate
            // produced.
            NewAssetNumber = string.Empty;
        }

        private async Task OnClone()
        {
            if (Validate())
            {
                IAsset clonedAsset = null;

                // The first delegate does the work and the second runs afterwards; clonedAsset
                // carries the result between them.
                await App.BackgroundProcessingService.Run(
                    async () =>
                    {
                        try
                        {
                            // Model must already be loaded, since its TenantId and Id identify the
                            // source asset.
                            clonedAsset = await _assetDomainService.Clone(Model.TenantId, Model.Id, NewAssetNumber);
                        }
                        catch (Exception ex)
                        {
                            // A failure is shown as an alert and leaves clonedAsset null, so the
                            // page stays open.
                            await App.AlertService.ShowError(ex.Message);
                        }
                    },
                    async () =>
                    {
                        if (clonedAsset != null)
                        {
                            // Two GoBack calls precede opening the clone's details; changing their
                            // count changes which page those details open above.
                            await App.BackgroundProcessingService.GoBack();
                            await App.BackgroundProcessingService.GoBack();
                            await App.BackgroundProcessingService.Navigate<AssetDetailsView>(clonedAsset);
                        }
                    });
            }
        }
    }
}
