/*
 * Loads the asset details screen for the action in CurrentAction: a blank asset, an asset built
 * from a template, a reload after the camera, or a stored asset by Id. Each loading branch shows
 * the loading popup and sets Data, then loads images, dependent records and context and sets the
 * edit flags and permissions. The shared tail clears CurrentAction, records the loaded owner and
 * location, raises DataLoaded and points the attachment service at the asset's tenant. GetById
 * fetches stored assets and moves the ErrorsChanged subscription onto the new Data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : DetailsViewModel<Asset>, IAssetDetailViewModel
    {
        #region Methods
        /// <summary>
        /// Any failure hides the popup, navigates back, then reports the error; state set before
        /// the failure stays as it was.
        /// </summary>
        private async Task InternalLoad()
        {
            try
            {
                IsLoading = true;
                ShowSaveAndFillForm = false;
                // When a clone origin is set and the clone destination was left dirty, Id goes
                // back to the origin asset; both flags are cleared here, so this happens once per
                // clone.
                if (!string.IsNullOrEmpty(_cloneOriginAssetId) && _cloneDestinationIsDirty)
                {
                    Id = _cloneOriginAssetId;
                    _cloneOriginAssetId = null;
                    _cloneDestinationIsDirty = false;
                }

                switch (CurrentAction)
                {
                    case AssetDetailsActions.CreateNew:
                        await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
                        Title = _translationService.Translate("CreateANewAsset");
                        // A blank asset built for Context.Id; its own Id is copied into Id so
                        // later steps address it.
                        Data = Asset.CreateNew(Context.Id);
                        SelectedStatus = Data.ResolvedStatus;
                        Id = Data.Id;
                        await LoadDependentRecords();
                        await LoadContext();
                        await LoadImages();
                        IsNew = true;
                        IsEditing = true;
                        // Save is offered when the user holds any of EditPermissions;
                        // save-and-fill also needs create:asset plus at least one of complete,
                        // reject or approve form.
                        HasSavePermissions = EditPermissions.Any(HasPermission);
                        ShowSaveMultiple = HasSavePermissions;
                        ShowSaveAndFillForm = HasPermission("create:asset") && (HasPermission("complete:form") || HasPermission("reject:form") || HasPermission("approve:form"));
                        // Marked dirty, so a new asset counts as unsaved even before the user
                        // types anything.
                        Data.IsDirty = true;
                        await _loadingService.HideLoadingPopup();
                        break;
                    case AssetDetailsActions.CreateNewFromTemplate:
                        await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
                        Title = _translationService.Translate("CreateANewAsset");
                        var asset = (Asset)await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).CreateFromTemplate(Context.Id, AssetTemplateId, true);

                        // Attribute references are resolved on the local asset before it becomes
                        // Data, so bindings first see it complete.
                        await ResolveAttributesReferences(asset);

                        Data = asset;
                        ResolveOptOutDependencies();
                        LoadLocations();
                        // The location selection is rebuilt from the asset's location id and its
                        // full name; an asset with no location gives null.
                        SelectedLocation = Data.Location != null ? IdNameValueObject.CreateNew(Data.Location.Id, Data.LocationFullName) : null;
                        SelectedStatus = Data.ResolvedStatus;
                        await LoadImages();
                        await LoadDependentRecords();
                        await LoadContext();
                        IsNew = true;
                        IsEditing = true;
                        HasSavePermissions = EditPermissions.Any(HasPermission);
                        ShowSaveMultiple = HasSavePermissions;
                        ShowSaveAndFillForm = HasPermission("create:asset") && (HasPermission("complete:form") || HasPermission("reject:form") || HasPermission("approve:form"));
                        Data.IsDirty = true;
                        await _loadingService.HideLoadingPopup();
                        break;
                    case AssetDetailsActions.TakingPicture:
                        // Returning from the camera keeps the asset on screen as it was; only Id
                        // is synced, with no popup and no reload.
                        Id = Data?.Id;
                        break;
                    case AssetDetailsActions.ViewExisting:
                    case AssetDetailsActions.FillingForm:
                        await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
                        // With no Id there is nothing to fetch: the popup is hidden and Data stays
                        // as it was.
                        if (string.IsNullOrEmpty(Id))
                        {
                            await _loadingService.HideLoadingPopup();
                        }
                        else
                        {
                            Title = _translationService.Translate("Asset");
                            await GetById();
                            ResolveOptOutDependencies();
                            await LoadImages();
                            await LoadContext();
                            // HasDiagram needs a diagram with a non-empty InternalName.
                            HasDiagram = Data.Diagram != null && !string.IsNullOrEmpty(Data.Diagram.InternalName);
                            IsNew = false;
                            IsEditing = true;
                            HasSavePermissions = EditPermissions.Any(HasPermission);
                            ShowSaveMultiple = false;
                            // An asset shown through an eco circle without public access opens
                            // read-only: update, editing and the edit button are all turned off.
                            if (!string.IsNullOrEmpty(Data.EcoCircleId) && Data.IsShownByEcoCircle && !Data.HasPublicAccess)
                            {
                                CanUpdateAsset = false;
                                IsEditing = false;
                                ShowEdit = false;
                            }

                            await LoadDependentRecords();
                            // Cleared after the dependent records are loaded, so values set while
                            // loading do not count as user edits.
                            Data.SetIsDirty(false);
                            await _loadingService.HideLoadingPopup();
                        }
                        break;
                }
                // Runs for every action, None included; None matches no case and leaves Data as it
                // was.
                IsLoading = false;
                CurrentAction = AssetDetailsActions.None;
                // Owner and location are kept as loaded, both null when there is no Data.
                _originalOwnerId = Data?.OwnerId;
                _originalLocationId = Data?.LocationId;
                // Follows CanUpdateAsset, so the eco-circle branch also removes the ability to
                // change the owner.
                CanChangeOwner = CanUpdateAsset;
                DataLoaded(Data);

                // The attachment service works on the tenant of the asset, not on that of the
                // signed-in user.
                if (Data != null)
                    _attachmentService.TenantId = Data.TenantId;
                _lastSelectedOwner = _currentSessionService.GetCachedOwner();
            }
            catch (Exception exception)
            {
                // The popup is hidden even when this pass never showed it, as in TakingPicture,
                // and then the screen navigates back before the error is reported.
                await _loadingService.HideLoadingPopup();
                await _navigationService.GoBack();
                await _exceptionHandlerService.HandleError(exception);
            }
        }

        /// <summary>
        /// Reloads the asset in Id under the signed-in tenant (the service checks access through the
        /// tenant's branches and eco circles) and rebuilds the location and status selections from it.
        /// </summary>
        private async Task GetById()
        {
            if (Data != null)
            {
                // Detached before Data is replaced, so a discarded asset no longer re-evaluates save.
                Data.ErrorsChanged -= RaiseCanExecuteChanged;
            }

            // Cleared before the await, so while the fetch runs the screen holds no asset rather
            // than the previous one.
            Data = null;
            Data = (Asset)await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, Id, true);
            LoadLocations();
            // As in the template branch, the location selection comes from the fetched asset.
            SelectedLocation = Data.Location != null ? IdNameValueObject.CreateNew(Data.Location.Id, Data.LocationFullName) : null;
            SelectedStatus = Data.ResolvedStatus;
            // Attached only after Data is replaced, so each asset carries one handler.
            Data.ErrorsChanged += RaiseCanExecuteChanged;
        }
        #endregion
    }
}
