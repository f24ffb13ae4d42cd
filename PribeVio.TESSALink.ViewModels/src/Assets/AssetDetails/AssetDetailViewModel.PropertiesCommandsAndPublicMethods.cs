/*
 * Holds the bindable state, the commands and the public operations of the asset detail view model.
 * Most properties wrap a backing field and raise change notification through SetProperty. Some
 * setters also write through to the loaded Data asset (location, part number) or start follow-up
 * work (status change, template load, command re-evaluation). Lookup lists such as manufacturers,
 * statuses and tags come from MainContentsViewModel. Location lists, asset searches, schedule
 * merges and file uploads go through service proxies chosen by the session's connected-services
 * flag. Several async void methods catch exceptions and hand them to the exception handler
 * service, so errors do not escape the fire-and-forget call.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.MainContents;
using System.Collections.Generic;
using PribeVio.Ignite.Measurements;
using Xamarin.Essentials;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.ObjectModel;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.Model.AssetLocationHistories;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : DetailsViewModel<Asset>, IAssetDetailViewModel
    {
        #region Properties

        public ObservableCollection<Asset> ChildAssets
        {
            get
            {
                return _childAssets;
            }

            set
            {
                SetProperty(ref _childAssets, value);
            }
        }

        public ObservableCollection<Form> CompletedForms
        {
            get
            {
                return _completedForms;
            }
            set
            {
                SetProperty(ref _completedForms, value);
            }
        }

        public IdNameValueObject Context
        {
            get { return _context; }
            set
            {
                SetProperty(ref _context, value);
            }
        }

        public AssetDetailsActions CurrentAction
        {
            get
            {
                return _currentAction;
            }

            set
            {
                SetProperty(ref _currentAction, value);
            }
        }

        public string CurrentAssetTemplateId
        {
            get { return _currentAssetTemplateId; }
            set { SetProperty(ref _currentAssetTemplateId, value); }
        }

        public string CurrentChipId
        {
            get
            {
                return _currentChipId;
            }
            set
            {
                SetProperty(ref _currentChipId, value);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so the UI is not told when it is
        /// reassigned.
        /// </summary>
        public string[] CreatePermissions { get; set; }

        public ObservableCollection<IdNameValueObject> EcoCircles
        {
            get { return _ecoCircles; }
            set
            {
                SetProperty(ref _ecoCircles, value);
            }
        }

        /// <summary>
        /// Auto-property without change notification; callers read it directly.
        /// </summary>
        public bool FirstLoad { get; set; }

        /// <summary>
        /// Set to true by the camera-capture handlers and reset to false at the start of a save, so
        /// it marks a return from the picture-taking flow.
        /// </summary>
        public bool FromModal { get; set; }

        public bool HasDiagram
        {
            get { return _hasDiagram; }
            set
            {
                SetProperty(ref _hasDiagram, value);
            }
        }

        public bool HasSavePermissions
        {
            get
            {
                return _hasSavePermissions;
            }

            set
            {
                SetProperty(ref _hasSavePermissions, value);
                // Both save commands are re-evaluated whenever permissions change, so
                // SaveMultipleCommand and SaveCommand must already be assigned before this setter
                // first runs, otherwise it throws NullReferenceException.
                SaveMultipleCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public IEnumerable<IntervalType> IntervalTypes
        {
            get
            {
                // Builds a fresh sequence of every IntervalType value on each read; nothing is
                // cached.
                return Enum.GetValues(typeof(IntervalType)).Cast<IntervalType>();
            }
        }
        public bool IsCheckedOut
        {
            get
            {
                return _isCheckedOut;
            }

            set
            {
                SetProperty(ref _isCheckedOut, value);
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        public bool IsOwnerSelected
        {
            get
            {
                // This is true only while editing and only when Data is loaded and has an
                // OwnerId.
                return Data?.OwnerId != null && IsEditing;
            }
        }

        public ObservableCollection<IAssetLocationHistory> LocationHistory
        {
            get
            {
                return _locationHistory;
            }
            set
            {
                SetProperty(ref _locationHistory, value);
            }
        }

        public ObservableCollection<ILocation> Locations
        {
            get
            {
                return _locations;
            }

            set
            {
                SetProperty(ref _locations, value);
            }
        }

        public ObservableCollection<IdNameValueObject> Manufacturers
        {
            get
            {
                // Each read builds a new collection sorted by Name from the shared manufacturer
                // list, so a binding that reads it twice gets two different instances.
                return new ObservableCollection<IdNameValueObject>(MainContentsViewModel.Manufacturers.OrderBy(n => n.Name));
            }
        }

        public ObservableCollection<MeasurementUnitGroup> MeasurementUnitGroups
        {
            get
            {
                // Lazily built on first read and cached in the field, so Measurement.GetAll runs
                // once per view model instance.
                return _measurementUnitGroups = _measurementUnitGroups ?? new ObservableCollection<MeasurementUnitGroup>(Measurement.GetAll());
            }
        }

        /// <summary>
        /// Cleared by the camera-capture handlers; it has no change notification.
        /// </summary>
        public bool NeedsRefresh { get; set; }

        public ObservableCollection<IdNameValueObject> Owners
        {
            get
            {
                return _owners;
            }

            set
            {
                SetProperty(ref _owners, value);
            }
        }

        public IdNameValueObject SelectedLocation
        {
            get
            {
                return _selectedLocation;
            }

            set
            {
                SetProperty(ref _selectedLocation, value);
                // A non-null selection only writes the Id into Data.LocationId and leaves
                // Data.Location as it was. Clearing the selection instead passes null to
                // Data.SetLocation. When Data is null neither branch touches the asset.
                if (Data != null && value != null)
                {
                    Data.LocationId = value?.Id;
                }            
                else if(Data!=null)
                {
                    Data.SetLocation(null);
                }
            }
        }

        public IdNameValueObject SelectedPartNumber
        {
            get
            {
                return _selectedPartNumber;
            }

            set
            {
                SetProperty(ref _selectedPartNumber, value);
                // The asset is only touched when the selected name differs from Data.PartNumber,
                // so re-selecting the current part number does not reload the template. For
                // example, with PartNumber "X", selecting {Id "t1", Name "Y"} sets PartNumber to
                // "Y" and loads template "t1".
                if (Data != null && value?.Name!=Data.PartNumber)
                {
                    Data.PartNumber = value?.Name;

                    // Setting the selection to null clears PartNumber but starts no template load.
                    if (value != null)
                    {
                        OnLoadAssetTemplate(value?.Id);
                    }
                }
            }
        }

        public CustomStatus SelectedStatus
        {
            get { return _selectedStatus; }
            set 
            { 
                SetProperty(ref _selectedStatus, value);
                // OnStatusChange runs on every assignment, whether or not SetProperty saw a
                // changed value.
                OnStatusChange();
            }
        }

        public ObservableCollection<TenantIdNameValueObject> SelectedTags
        {
            get { return _selectedTags; }
            set
            {
                SetProperty(ref _selectedTags, value);

            }
        }

        public bool ShowAttachmentDoneButton
        {
            get
            {
                return _showAttachmentDoneButton;
            }

            set
            {
                SetProperty(ref _showAttachmentDoneButton, value);
            }
        }

        /// <summary>
        /// When Context is null the lifted comparison yields false, so the context selector is
        /// shown only for two or more contexts.
        /// </summary>
        public bool ShowContext => MainContentsViewModel.Context?.Count > 1;

        /// <summary>
        /// Label generation is offered only for saved assets and only when the tenant preferences
        /// enable the AldatoLabel custom feature.
        /// </summary>
        public bool ShowGenerateLabel => !IsNew && MainContentsViewModel.TenantPreferences.HasCustomFeature(CustomFeatureType.AldatoLabel);

        public bool ShowSaveAndFillForm
        {
            get
            {
                return _showSaveAndFillForm;
            }

            set
            {
                SetProperty(ref _showSaveAndFillForm, value);
            }
        }

        public bool ShowSaveMultiple
        {
            get
            {
                return _showSaveMultiple;
            }
            set
            {
                SetProperty(ref _showSaveMultiple, value);
            }
        }

        public List<CustomStatus> StatusTypes
        {
            get
            {
                // Returns the shared list from MainContentsViewModel itself, so changes made
                // through this property affect every user of that list.
                return MainContentsViewModel.Statuses;
            }
        }

        public ObservableCollection<TenantIdNameValueObject> Tags => MainContentsViewModel.Tags;

        public ObservableCollection<Template> Templates
        {
            get { return _templates; }
            set
            {
                SetProperty(ref _templates, value);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public ObservableCollection<MeasurementUnit> UnitOfMeasurements
        {
            get
            {
                // Lists every MeasurementUnit value sorted by its enum name text, not by numeric
                // value, and builds a new collection on each read.
                return new ObservableCollection<MeasurementUnit>(Enum.GetValues(typeof(MeasurementUnit)).Cast<MeasurementUnit>().ToList().OrderBy(x => x.ToString()).ToArray());
            }
        }
        #endregion
        #region Commands

        public RelayCommand<AssetAttribute> ClearAttributeValueCommand { get; set; }

        public RelayCommand ClearCategoryDetailCommand { get; set; }

        public RelayCommand ClearDiagramCommand { get; set; }

        public RelayCommand ClearEcoCircleCommand { get; set; }

        public RelayCommand ClearImageCommand { get; set; }

        public RelayCommand ClearLocationCommand { get; set; }

        public RelayCommand ClearManufacturerCommand { get; set; }

        public RelayCommand ClearOwnerCommand { get; set; }

        /// <summary>
        /// Commands with a protected setter can only be assigned from this class or derived
        /// classes; the others may be replaced from outside.
        /// </summary>
        public RelayCommand ClearParentCommand { get; protected set; }

        public RelayCommand ClearStatusCommand { get; protected set; }
        
        public RelayCommand ClearTagsCommand { get; set; }
        
        public RelayCommand CloneCommand { get; set; }

        public RelayCommand<Attachment> DeleteAttachmentCommand { get; set; }

        public RelayCommand<AssetAttribute> DeleteAttributeCommand { get; set; }

        public RelayCommand<string> DeleteChipCommand { get; set; }
        public RelayCommand<AssetSchedule> DeleteScheduleCommand { get; set; }

        public RelayCommand<TenantIdNameValueObject> DeleteTagCommand { get; set; }

        public RelayCommand<Attachment> DownloadAttachmentCommand { get; set; }

        public RelayCommand GetCurrentLocationCommand { get; set; }

        public RelayCommand GetLatestCertCommand { get; set; }
        
        public RelayCommand LoadAssetScheduleCommand { get; set; }

        public RelayCommand<string> LoadAssetTemplateCommand { get; protected set; }

        public RelayCommand LoadCheckInOutCommand { get; set; }

        public RelayCommand LoadChildAssetsCommand { get; set; }

        public RelayCommand LoadCompletedWorkCommand { get; set; }

        public RelayCommand LoadLocationHistoryCommand { get; set; }

        public RelayCommand LoadLocationsCommand { get; set; }

        public RelayCommand<string> NavigateCommand { get; protected set; }

        public RelayCommand NavigateToGpsCoordinateCommand { get; set; }
        public RelayCommand<AssetSchedule> NewFormCommand { get; set; }

        public RelayCommand<Template> NewFormWithTemplateCommand { get; set; }
        
        public RelayCommand OnStatusChangeCommand { get; set; }
        
        public RelayCommand OpenDiagramCommand { get; protected set; }
        
        public RelayCommand OpenGenerateLabelModalCommand { get; set; }
        
        public RelayCommand OpenImageCommand { get; set; }

        public RelayCommand PickAttachmentImageCommand { get; set; }

        public RelayCommand PickImageCommand { get; set; }

        public RelayCommand RefreshCommand { get; set; }

        public RelayCommand ReorderCommand { get; set; }

        public RelayCommand SaveAndFillFormCommand { get; set; }
        public RelayCommand SaveMultipleCommand { get; set; }

        public RelayCommand ScanBarcodeCommand { get; protected set; }

        public RelayCommand ScanChipCommand { get; protected set; }

        public RelayCommand SelectCategoryCommand { get; set; }

        public RelayCommand SelectLocationCommand { get; set; }

        public RelayCommand ShowMenuCommand { get; protected set; }

        public RelayCommand TransferCommand { get; set; }

        public RelayCommand<Asset> ViewChildAssetDetailsCommand { get; protected set; }

        public RelayCommand<Asset> ViewDetailsCommand { get; set; }

        public RelayCommand<Form> ViewFormDetailsCommand { get; set; }
        
        public RelayCommand ViewParentCommand { get; protected set; }
        
        public RelayCommand<Form> WorkflowDetailsCommand { get; set; }

        #endregion

        #region Methods

        public async Task AddAttachment(string fileName, byte[] file, bool useFileNameAsInternalName = false)
        {            
            // Only the last path segment is kept, so a full picker path such as a folder path
            // ending in "photo.png" becomes "photo.png" before the attachment is generated.
            fileName = System.IO.Path.GetFileName(fileName);
            Attachment attachment = GenerateAttachment(fileName, useFileNameAsInternalName);


            // Attachments is an array, so adding one means building a new array. Both branches
            // assign Data.Attachments before PublishFile is awaited, which means the new entry is
            // already on the asset if the upload throws.
            if (Data.Attachments == null || !Data.Attachments.Any())
            {
                Data.Attachments = new Attachment[] { attachment };

                // The upload is stored under the attachment's InternalName for the asset's tenant,
                // and that name links the attachment record to the file.
                await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(Data.TenantId, attachment.InternalName, file);
            }
            else
            {
                var attachments = Data.Attachments.ToList();
                attachments.Add(attachment);
                Data.Attachments = attachments.ToArray();

                await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(Data.TenantId, attachment.InternalName, file);
            }
            
        }

        public async void CheckOut()
        {
            try
            {
                // The four translated strings and the OnUserSelected callback are passed to the
                // SelectUser delegate. Any exception from the delegate or the callback is routed
                // to the exception handler.
                await SelectUser.Invoke(_translationService.Translate("CheckOut"), _translationService.Translate("CheckOutTo"), _translationService.Translate("Cancel"), _translationService.Translate("CheckOut"), OnUserSelected);

            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Clears both the navigation object and its Id so that neither keeps a stale location.
        /// </summary>
        public void ClearLocation()
        {
            Data.Location = null;
            Data.LocationId = null;
        }

        public async Task<IAsset[]> GetAssets(string assetNumber, params string[] assetsNumbersToExclude)
        {
            // Returns null when the inner search returns null, which happens for a null or empty
            // asset number.
            var assets = await GetAssets(assetNumber);
            if (assets == null)
            {
                return null;
            }
            // Excluded entries are picked from the same result array, so Except removes exactly
            // those instances. For example, results "A1" and "A2" with "A2" excluded leave only
            // "A1".
            var toExclude = assets.Where(x => assetsNumbersToExclude.Contains(x.Number));
            return assets.Except(toExclude).ToArray();
        }

        public async Task<IAsset[]> GetAssets(string assetNumber)
        { 

            // A null or empty asset number skips the search entirely and falls through to return
            // null.
            if (!string.IsNullOrEmpty(assetNumber))
            {
                var beginsWith = SearchCriteriaItem<Asset>.CreateNew("number", SearchCriteriaOperation.StartsWith, assetNumber, SearchCriteriaCondition.And);
                // The second criterion uses Contains. Both items are joined with And, so a match
                // must satisfy both operations.
                var contains = SearchCriteriaItem<Asset>.CreateNew("number", SearchCriteriaOperation.Contains, assetNumber, SearchCriteriaCondition.And);

                var criteria = new SearchCriteria<Asset>();
                criteria.AddItem(beginsWith);
                criteria.AddItem(contains);
                // Only the first page of up to 50 matches is requested, so further matches are
                // never returned.
                criteria.PageSize = 50;
                criteria.PageNumber = 1;

                var result = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Search(base.CurrentUser.TenantId, criteria, true);
                // When an existing asset is loaded, assets already in a relationship with it are
                // removed from the results, so it cannot be linked to them again.
                if (!string.IsNullOrEmpty(Id) && Data != null)
                {
                    var relatedAssets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetRelationship(Data.TenantId, base.Id, false, true);

                    if (relatedAssets != null && relatedAssets.Any())
                    {
                        // The related Id array is rebuilt for every result item; the filter keeps
                        // results whose Id is not among the related assets.
                        return result.Where(x => !relatedAssets.Select(y => y.Id).ToArray().Contains(x.Id)).ToArray();
                    }
                    else
                    {
                        return result;
                    }

                }
                else
                {
                    return result;
                }
            }

            return null;
        }
        public override async void Load()
        {
            // Exceptions from InternalLoad are not caught here and leave this async void method
            // unhandled.
            await InternalLoad();
        }

        public async void LoadLocations()
        {
            try
            {
                // Location selection is disabled before any check, so it stays disabled when there
                // is no owner or when the fetch throws.
                CanSelectLocation = false;
                // An owner Id that is null, empty or whitespace only counts as no owner, and no
                // locations are fetched.
                if (string.IsNullOrEmpty(Data?.OwnerId?.Trim()))
                {
                    CanSelectLocation = false;
                    return;
                }

                var locations = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(Data?.OwnerId);
                // Locations are sorted by name, and selection is enabled again only after the list
                // has been replaced.
                Locations = new ObservableCollection<ILocation>(locations.OrderBy(x => x.Name).ToArray());
                CanSelectLocation = true;


            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public async void MergeSchedules()
        {
            try
            {
                // Nothing happens unless an asset is loaded and it has an asset template.
                if (Data != null && !string.IsNullOrEmpty(Data.AssetTemplateId))
                {
                   // The tenant comes from the selected Context and falls back to the current
                   // user's tenant when there is no context.
                   var schedules = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).MergeSchedules(Context?.Id ?? CurrentUser.TenantId, Data.AssetTemplateId, Data.OwnerId, Data.Id);
                    Data.Schedules = schedules;
                    // Runs after the merged schedules replace Data.Schedules, so their dates are
                    // normalised and their template names are resolved.
                    await LoadScheduleDependencies();

                }
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public async void OnAddAttachment()
        {
            // A null filter is passed to the dialog; a null result means the user cancelled, and
            // nothing is added.
            var file = _applicationManager.OpenFileDialog(null);
            if (file!=null)
            {               
                await AddAttachment(file.FileName, file.FileArray);
            }
        }

        public async void OnAddMultiAttachment()
        {
            // The action is set before the attachment service runs so that other handlers can see
            // a picture is being taken.
            CurrentAction = AssetDetailsActions.TakingPicture;

            // The service receives the current attachments and its returned array replaces them
            // completely.
            Data.Attachments = await _attachmentService.AddAttachment(Data.Attachments);          
        }

        public async void OnNavigateToGpsCoordinate()
        {
            // Both latitude and longitude are required; if either is missing, or no asset is
            // loaded, an error is shown instead of opening the map.
            if (Data == null || !Data.Latitude.HasValue || !Data.Longitude.HasValue)
            {
                await _alertService.ShowError(_translationService.Translate("InvalidCoordinates"));
                return;
            }

            var location = new Xamarin.Essentials.Location(Data.Latitude.Value, Data.Longitude.Value);
            // The map pin is labelled with the asset number and directions open in driving mode.
            var options = new MapLaunchOptions { Name = Data.Number, NavigationMode = NavigationMode.Driving };

            try
            {
                await Map.OpenAsync(location, options);
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }
        #endregion
    }
}
