/*
 * Command handlers for the asset detail screen. They clear fields of the loaded asset (Data) and
 * the on-screen state tied to them, capture photos, barcodes, chips and GPS coordinates, and load
 * the related lists: check-ins and check-outs, child assets, completed forms and location history.
 * The lists come through domain service proxies that are connected or local according to the
 * session setting. Other handlers open the clone, reorder, save-and-fill-form and create-multiple
 * modals and react to their Completed events, or fetch the latest certificate PDF. Most async
 * handlers show the loading popup first and must hide it on every path, including errors.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple;
using PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm;
using System;
using System.IO;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using System.Linq;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : DetailsViewModel<Asset>, IAssetDetailViewModel
    {

        #region Private methods

        private void OnClearDiagram()
        {
            // Both the diagram reference stored on the asset and the diagram shown on screen are
            // cleared, so the page and the asset stay in step.
            Data.Diagram = null;
            AssetDiagram = null;
        }

        private void OnClearEcoCircle()
        {
            // The eco circle is cleared through the asset's setter method rather than by assigning
            // a property.
            Data.SetEcoCircle(null);
        }

        private void OnClearImage()
        {
            Data.Image = null;
            AssetImage = null;
        }

        private void OnClearLocation()
        {
            // The location and its id are cleared together so the name/id pair on the asset never
            // disagrees, and the picker selection is dropped as well.
            Data.Location = null;
            Data.LocationId = null;
            SelectedLocation = null;
        }

        private void OnClearManufacturer()
        {
            // Unlike most of the clear handlers, the manufacturer and owner handlers do nothing
            // when no asset is loaded.
            if (Data != null)
            {
                Data.Manufacturer = null;
                Data.ManufacturerId = null;
            }
        }
        private void OnClearOwner()
        {
            if (Data != null)
            {
                // Clearing the owner also clears the location and turns off location selection, so
                // no location is left on an asset without an owner.
                OnClearLocation();
                Data.Owner = null;
                Data.OwnerId = null;
                CanSelectLocation = false;
            }
        }

        private void OnClearParent()
        {
            Data.SetParent(null);
        }

        private void OnClearStatus()
        {
            // Clearing the status resets it to Active rather than leaving it empty. The custom
            // status id is dropped, and the picker selects the StatusTypes entry whose Id is the
            // enum name "Active", or null when the list has none.
            Data.CurrentStatus = AssetStatusType.Active;
            Data.CustomStatusId = null;
            SelectedStatus = StatusTypes.FirstOrDefault(n => n.Id == AssetStatusType.Active.ToString());
        }

        private void OnClearTags()
        {
            Data.Tags = null;
        }

        private async void OnClone()
        {
            // The clone modal gets the current asset. The origin id and a not-dirty flag are kept
            // on this view model for the clone flow to use when it returns.
            CurrentAction = AssetDetailsActions.None;
            _cloneViewModel.Data = Data;
            _cloneOriginAssetId = Id;
            _cloneDestinationIsDirty = false;
            await _navigationService.NavigateModalAsync("CloneView", _cloneViewModel as CloneViewModel, true);
        }

        private async void OnCompleteSaveAndFillForm(AssetSchedule assetSchedule)
        {
            try
            {
                // The asset is saved before the form is started, so a failed save throws before
                // any form is created. The catch hides the popup because the failure may come
                // after a popup was shown.
                await InternalOnSave(false);
                await InternalNewForm(assetSchedule);
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        

        private void OnCompleteSaveMultiple(ObservableCollection<Asset> assets)
        {
            // The handler unsubscribes itself so that one completion runs it once; OnSaveMultiple
            // subscribes it again each time. The screen then shows the first created asset; for
            // example, after three are created, Id takes the first one in the collection, and Data
            // is marked as not dirty.
            _createMultipleViewModel.Completed -= OnCompleteSaveMultiple;
            CurrentAction = AssetDetailsActions.ViewExisting;
            Id = assets.FirstOrDefault().Id;
            Data.SetIsDirty(false);
        }

        private void OnDeleteTag(TenantIdNameValueObject tag)
        {
            // A tag is removed only when it is present. Remove drops the first equal element, and
            // a new array is assigned so that the Tags setter sees the change.
            if (Data.Tags != null && Data.Tags.Any() && Data.Tags.Contains(tag))
            {
                var list = Data.Tags.ToList();
                list.Remove(tag);
                Data.Tags = list.ToArray();
            }
        }

        private async void OnGetCurrentLocation()
        {
            try
            {
                // The chosen button is compared with the translated captions, so the check works
                // in any language. Cancel matches neither caption, which leaves coordinates null
                // and latitude and longitude unchanged.
                var action = await _notificationService.ShowActionSheet(_translationService.Translate("GetGSPCoordinates"), _translationService.Translate("Cancel"), null, _translationService.Translate("Current"), _translationService.Translate("LastKnown"));
                await _loadingService.ShowLoadingPopup();
                GpsCoordinate coordinates = null;
                if (action.Equals(_translationService.Translate("Current")))
                {
                    // The requested accuracy comes from the session settings.
                    coordinates = await _geolocationService.GetCurrent(_currentSessionService.GetGeolocationAccuracy());
                }
                else if (action.Equals(_translationService.Translate("LastKnown")))
                {
                    coordinates = await _geolocationService.GetLastKnown();
                }
                if (coordinates != null)
                {
                    Data.Latitude = coordinates.Latitude;
                    Data.Longitude = coordinates.Longitude;
                }
            }
            catch (Exception ex) 
            { 
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                // The popup is hidden in finally so that it is hidden on every path, including
                // cancel and errors.
                await _loadingService.HideLoadingPopup();
            }
        }

        private async void OnGetLatestCertCommand()
        {
            // A certificate can only be fetched for a saved asset that has an id. The popup shown
            // here is hidden inside InternalViewLatestCertReport.
            if (Data != null && !string.IsNullOrEmpty(Data.Id))
            {
                await _loadingService.ShowLoadingPopup();

                await InternalViewLatestCertReport(string.Empty);
            }
        }

        /// <summary>
        /// Fetches the PDF of this asset's latest certificate from the server and opens it. A 401
        /// asks for one online login and retries once; any other failure shows the server message.
        /// The loading popup opened by the caller is hidden on every path.
        /// </summary>
        private async Task InternalViewLatestCertReport(string reportTemplateId)
        {
            var assetIds = new[] { Data.Id };
            // The configured URL is a format string whose placeholder receives the current user's
            // tenant id.
            var getLatestCertApiURL = string.Format(_clientAppOptions.GetLatestCertApiURL, CurrentUser.TenantId);
            byte[] report = null;
            try
            {
                // The body is an array holding this one asset's id, and the current user's access
                // token is sent as the bearer token.
                report = await _httpRepository.Post<object>(getLatestCertApiURL, $"Bearer {CurrentUser.AccessToken}", assetIds);
            }
            catch (Exception ex)
            {
                // A 401 is recognised only by the exception message being exactly "Unauthorized".
                if (ex.Message == "Unauthorized")
                {
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowError(_translationService.Translate("YourTokenIsEitherInvalidOrYourSessionHasExpiredPleaseLoginToContinue"));
                    LoginResult result = await _loginService.LoginOnline();
                    // If the login is cancelled or fails, an error is shown and no retry happens;
                    // the popup is already hidden on this path.
                    if (result == null || result.IsError)
                    {
                        await _alertService.ShowError(_translationService.Translate("YouMustLoginToViewTheReport"));
                        return;
                    }

                    // The retry reads the refreshed access token saved with the profile.
                    if (await _userProfileService.SaveUserProfile(CurrentUser, result))
                        report = await _httpRepository.Post<object>(getLatestCertApiURL, $"Bearer {CurrentUser.AccessToken}", assetIds);
                }
                else
                {
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowError(_translationService.Translate("NotAbleToRetrieveReportFromTheServer") + ex.Message);
                    return;
                }
            }

            // This point is reached after a success or after the 401 path. If the profile save
            // returned false, report is still null and nothing is opened.
            await _loadingService.HideLoadingPopup();
            if (report != null)
            {
                // The temp directory is created when it does not exist yet.
                if (!Directory.Exists(_applicationManager.ApplicationTempDirectory))
                    Directory.CreateDirectory(_applicationManager.ApplicationTempDirectory);

                // Each report gets a new GUID file name, so a new report never overwrites an
                // earlier file.
                var reportFileName = Path.Combine(_applicationManager.ApplicationTempDirectory, Guid.NewGuid().ToString() + ".pdf");
                File.WriteAllBytes(reportFileName, report);
                await _applicationManager.OpenFile(new Uri(reportFileName, UriKind.Absolute));
            }
        }

        private void OnLoadAssetSchedule()
        {
        }

        private async void OnLoadAssetTemplate(string assetTemplateId)
        {
            // Applying a template replaces Data entirely, so it only happens after the user
            // confirms.
            if (await _alertService.ShowYesNoQuestion(_translationService.Translate("AreyousurethatyouwanttoapplythisAssetTemplate")))
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
                // The image and diagram are cleared so that LoadImages fills them from the new
                // asset, not the old one.
                AssetImage = null;
                AssetDiagram = null;
                try
                {
                    // A new asset is built from the template for the current context tenant, using
                    // a connected or local proxy according to the session setting.
                    Asset newAsset = (Asset)await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).CreateFromTemplate(Context.Id, assetTemplateId, true);
                    // The fields copied from the current asset keep its identity, codes, dates,
                    // placement, ownership, parent, status and status log; all other fields come
                    // from the template.
                    newAsset.Barcode = Data.Barcode;
                    newAsset.ChipId = Data.ChipId;
                    newAsset.CreationDate = Data.CreationDate;
                    newAsset.Creator = Data.Creator;
                    newAsset.CreatorId = Data.CreatorId;
                    newAsset.CurrentStatus = Data.CurrentStatus;
                    newAsset.DateOfManufacture = Data.DateOfManufacture;
                    newAsset.ExpiryDate = Data.ExpiryDate;
                    newAsset.InServiceDate = Data.InServiceDate;
                    newAsset.Latitude = Data.Latitude;
                    newAsset.Longitude = Data.Longitude;
                    newAsset.Location = Data.Location;
                    newAsset.LocationId = Data.LocationId;
                    newAsset.Number = Data.Number;
                    newAsset.Owner = Data.Owner;
                    newAsset.OwnerId = Data.OwnerId;
                    newAsset.Parent = Data.Parent;
                    newAsset.ParentId = Data.ParentId;
                    newAsset.SerialNumber = Data.SerialNumber;
                    newAsset.StatusLog = Data.StatusLog;
                    Data = newAsset;
                    await LoadImages();
                    await _loadingService.HideLoadingPopup();
                }
                catch (Exception ex) 
                { 
                    await _loadingService.HideLoadingPopup();
                    await _exceptionHandlerService.HandleError(ex);
                }
            }
        }

        private async void OnLoadCheckInOut()
        {
            // An unsaved or unloaded asset gets no list, and every check flag is set to false, so
            // neither check-in nor check-out is offered.
            if (IsNew || string.IsNullOrEmpty(Id) || Data == null)
            {
                CheckInOutList = null;
                CanCheckIn = false;
                CanCheckOut = false;
                IsCheckedOut = false;
                return;
            }
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
            var checkInOuts = await _domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>(_currentSessionService.GetUseConnectedServices()).GetByAssetId(Data.TenantId, Id);
            // The list is sorted newest operation first.
            CheckInOutList = new ObservableCollection<IAssetCheckInOut>(checkInOuts.ToArray().OrderByDescending(x => x.OperationDate));

            // Check-out is allowed when there is no history or when the newest operation is a
            // check-in. Check-in is the opposite, and IsCheckedOut follows CanCheckIn. For
            // example, if the newest operation is CheckOut, then CanCheckOut is false, and
            // CanCheckIn and IsCheckedOut are true.
            CanCheckOut = !CheckInOutList.Any() || CheckInOutList.OrderByDescending(x => x.OperationDate).First().OperationType == AssetCheckOperationType.CheckIn;
            CanCheckIn = !CanCheckOut;
            IsCheckedOut = CanCheckIn;
            await _loadingService.HideLoadingPopup();
        }

        private async void OnLoadChildAssets()
        {
            if (IsNew || string.IsNullOrEmpty(Id) || Data == null)
            {
                return;
            }
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
            var assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetChildrenById(Data.TenantId, Id, false);
            // Children are ordered by newest creation date, and their images are loaded before the
            // collection is assigned.
            ChildAssets = await LoadAssetImages(assets.Cast<Asset>().OrderByDescending(x => x.CreationDate).ToArray<IAsset>());
            await _loadingService.HideLoadingPopup();
        }

        private async void OnLoadCompletedWork()
        {
            if (IsNew || string.IsNullOrEmpty(Id) || Data == null)
            {
                // A new asset gets an empty collection rather than null. The child and location
                // history handlers instead leave their lists untouched.
                CompletedForms = new ObservableCollection<Form>();
                return;
            }
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
            
            var result = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).GetCompletedWork(Data.TenantId, Id);

            // Completed forms are shown newest completion first.
            CompletedForms = new ObservableCollection<Form>(result.Cast<Form>().OrderByDescending(x => x.CompletedDate));
            await _loadingService.HideLoadingPopup();
        }

        private async void OnLoadLocationHistory()
        {
            if (IsNew || string.IsNullOrEmpty(Id) || Data == null)
            {
                return;
            }
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));

            var locationHistory = await _domainServiceProxy.GetServiceProxy<IAssetLocationHistoryDomainService>(_currentSessionService.GetUseConnectedServices()).GetByAssetId(Data.TenantId, Id);
            LocationHistory = new ObservableCollection<IAssetLocationHistory>(locationHistory.ToArray());
            await _loadingService.HideLoadingPopup();
        }

        private void OnNavigate(string pageName)
        {
            Navigate(pageName);
        }

        private async void OnOpenDiagram()
        {
            // The file is looked up under the diagram's own tenant id when it has one, and
            // otherwise under the asset's tenant.
            var tenantId = string.IsNullOrEmpty(Data.Diagram.TenantId) ? Data.TenantId : Data.Diagram.TenantId;
            await _applicationManager.OpenFile(tenantId, Data.Diagram.InternalName, Data.Diagram.Name);
        }

        private async void OnOpenImage()
        {
            var tenantId = string.IsNullOrEmpty(Data.Image.TenantId) ? Data.TenantId : Data.Image.TenantId;
            await _applicationManager.OpenFile(tenantId, Data.Image.InternalName, Data.Image.Name);
        }

        private async void OnPickAttachmentImage()
        {
            // The action and flags record that the screen is being left for the photo picker. The
            // attachment is added only when bytes come back, so cancelling adds nothing.
            CurrentAction = AssetDetailsActions.TakingPicture;
            FromModal = true;
            NeedsRefresh = false;
            var fileName = $"{Guid.NewGuid().ToString()}.png";
            var imageBytes = await _photoCaptureService.PickPhotoAndAnnotate(fileName, CurrentUser, _imageEditorService);
            if (imageBytes != null && imageBytes.Length > 0)
            {
                await AddAttachment(fileName, imageBytes, true);
            }
        }

        private async void OnPickImage()
        {
            bool sure = true;
            // Confirmation is asked only when the asset already has a stored image, one with an
            // internal name.
            if (this.Data.Image != null && !string.IsNullOrEmpty(this.Data.Image.InternalName))
            {
                sure = await _alertService.ShowYesNoQuestion(_translationService.Translate("AreYouSureYouWantToReplaceThisImage"));
            }
            if (sure)
            {
                CurrentAction = AssetDetailsActions.TakingPicture;
                FromModal = true;
                NeedsRefresh = false;
                var fileName = $"{Guid.NewGuid().ToString()}.png";
                var imageBytes = await _photoCaptureService.PickPhotoAndAnnotate(fileName, CurrentUser, _imageEditorService);
                CurrentAction = AssetDetailsActions.TakingPicture;
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    // This replaces the asset's main image, whereas the attachment handler above
                    // adds a separate attachment.
                    SaveImage(fileName, imageBytes);
                }
            }
        }

        private void OnRefresh()
        {
            // Refresh returns to view-existing mode and reloads the asset.
            CurrentAction = AssetDetailsActions.ViewExisting;
            Load();
        }

        private async void OnReorder()
        {
            CurrentAction = AssetDetailsActions.None;
            // The reorder view model loads its own data first, then receives the current asset as
            // a one-item list.
            await ((ReorderViewModel)_reorderViewModel).GetData();
            _reorderViewModel.Data = new ObservableCollection<IAssetProjection>(new IAssetProjection[] { Data });
            await _navigationService.NavigateModalAsync("ReorderView", _reorderViewModel as ReorderViewModel, true);
        }

        private async void OnSaveAndFillForm()
        {
            FromModal = false;
            // Required fields are checked first. The asset must also have a schedule, because the
            // form filled afterwards is started for a chosen schedule.
            CheckRequiredFields();
            if (!AllRequired)
            {
                await _alertService.ShowError(_translationService.Translate("AllrequiredfieldsneedtofilledoutbeforetheAssetcanbesaved"));
                return;
            }
            
            if (Data.Schedules == null || !Data.Schedules.Any())
            {
                await _alertService.ShowError(_translationService.Translate("ThisAssetDoesNotHaveAnySchedule"));
                return;
            }
            // Tag value objects become pairs of tag id and tenant id for saving; when Tags is
            // null, TagIds is null.
            Data.TagIds = Data.Tags?.Select(x => new TagAssociation()
            {
                TagId = x.Id,
                TenantId= x.TenantId
            }).ToArray();
            await LoadDependentRecords();
           
            _saveAndFillFormViewModel.Load(Data);
            // Unsubscribing before subscribing keeps one handler attached, so repeated openings do
            // not run the completion several times.
            _saveAndFillFormViewModel.Completed -= OnCompleteSaveAndFillForm;
            _saveAndFillFormViewModel.Completed += OnCompleteSaveAndFillForm;
            CurrentAction = AssetDetailsActions.None;
            ((SaveAndFillFormViewModel)_saveAndFillFormViewModel).IsMultiple = false;
            await _navigationService.NavigateModalAsync("SaveAndFillFormView", (SaveAndFillFormViewModel)_saveAndFillFormViewModel, true);
        }

        private async void OnSaveMultiple()
        {
            // The popup is shown before validation here, so every early return must hide it first.
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
            FromModal = true;
            CheckRequiredFields();
            if (!AllRequired)
            {
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(_translationService.Translate("AllrequiredfieldsneedtofilledoutbeforecreatingmultipleAssets"));
                return;
            }

            Data.TagIds = Data.Tags?.Select(x => new TagAssociation()
            {
                TagId = x.Id,
                TenantId = x.TenantId
            }).ToArray();
            await LoadDependentRecords();
          
            _createMultipleViewModel.Load(Data);
            _createMultipleViewModel.Completed -= OnCompleteSaveMultiple;
            _createMultipleViewModel.Completed += OnCompleteSaveMultiple;
            CurrentAction = AssetDetailsActions.None;
            await _loadingService.HideLoadingPopup();
            await _navigationService.NavigateModalAsync("CreateMultipleView", (CreateMultipleViewModel)_createMultipleViewModel, true);
            
        }

        private async void OnScanBarcode()
        {
            CurrentAction = AssetDetailsActions.ScanningBarcode;
            FromModal = true;
            // An empty result, such as a cancelled scan, leaves the existing barcode unchanged.
            var barcode = await _barcodeReaderService.Read();
            if (!string.IsNullOrEmpty(barcode))
            {
                Data.Barcode = barcode;
            }
        }

        private void OnScanChip()
        {
            CurrentAction = AssetDetailsActions.ScanningChip;
            FromModal = true;
            // The action and flag are set before the scan starts; the scan itself is handled by
            // ScanChip.
            this.ScanChip();
        }

        #endregion
    }
}
