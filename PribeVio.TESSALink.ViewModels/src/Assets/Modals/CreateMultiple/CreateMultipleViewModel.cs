/*
 * Builds a batch of new assets from one template asset. Load stores the template, seeds one row
 * and sets Quantity to 2. OnRefresh then grows or trims the Data rows to Quantity, and
 * RefreshAssetNumbers fills each row's number from Prefix, StartNumber and CountBy, optionally
 * copying it into barcode and serial number. The chip handlers edit a row's ChipId by assigning a
 * new array. InternalSave validates the rows, clones the template once per row and sends all
 * clones in one CreateNew call. OnSave and the save-and-fill path then raise Completed. Load must
 * run before any refresh or save, since those read Data and _firstAsset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple
{
    /// <summary>
    /// CreateMultiple View Model.
    /// </summary>
    public class CreateMultipleViewModel : ViewModel, ICreateMultipleViewModel
    {
        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ISaveAndFillFormViewModel _saveAndFillFormViewModel;
        private readonly ITranslationService _translationService;

        /// <summary>
        /// Holds the assets built by the last InternalSave; Load and OnCancel reset it to null.
        /// </summary>
        private ObservableCollection<Model.Assets.Asset> _assetModels;
        private bool _barcodeCopy;
        /// <summary>
        /// Step between consecutive numbers; when null, RefreshAssetNumbers leaves the numeric part
        /// empty and every row gets only Prefix.
        /// </summary>
        private int? _countBy;
        private ObservableCollection<CreateMultipleAssetModel> _data;
        /// <summary>
        /// Template set by Load; every save clones it per row, and InternalSave stamps creator,
        /// dates and status log onto it in place first.
        /// </summary>
        private Model.Assets.Asset _firstAsset;
        private bool _hasItemSelected;
        private bool _hasSetQuantity;
        private string _prefix;
        private int _quantity;
        private CreateMultipleAssetModel _selectedAsset;
        private bool _serialNumberCopy;
        private string _startNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateMultipleViewModel" /> class.
        /// </summary>
        /// <param name="currentUser">ICurrentUser.</param>
        /// <param name="alertService">IAlertService.</param>
        /// <param name="currentSessionService">ICurrentSessionService.</param>
        /// <param name="domainServiceProxy">IDomainServiceProxy.</param>
        /// <param name="exceptionHandlerService">IExceptionHandlerService.</param>
        /// <param name="navigationService">INavigationService.</param>
        /// <param name="translationService">ITranslationService.</param>
        /// <param name="saveAndFillFormViewModel">ISaveAndFillFormViewModel.</param>
        /// <param name="loadingService">ILoadingService.</param>
        public CreateMultipleViewModel(
            ICurrentUser currentUser,
            IAlertService alertService,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            INavigationService navigationService,
            ITranslationService translationService,
            ISaveAndFillFormViewModel saveAndFillFormViewModel,
            ILoadingService loadingService)
            : base(currentUser)
        {
            // Each dependency is null-checked, and the exception carries the parameter name.
            _alertService = alertService ?? throw new TESSALinkException("alertService");
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException("exceptionHandlerService");
            _navigationService = navigationService ?? throw new TESSALinkException("navigationService");
            _translationService = translationService ?? throw new TESSALinkException("translationService");
            _loadingService = loadingService ?? throw new TESSALinkException("loadingService");
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException("domainServiceProxy");
            _currentSessionService = currentSessionService ?? throw new TESSALinkException("currentSessionService");
            _saveAndFillFormViewModel = saveAndFillFormViewModel ?? throw new TESSALinkException("saveAndFillFormViewModel");

            // Rows and numbers are not updated when Quantity, Prefix, StartNumber, CountBy or the
            // copy flags change; only this command and Load apply them.
            RefreshCommand = new RelayCommand(OnRefresh);
            AddCommand = new RelayCommand(OnAdd);
            DeleteCommand = new RelayCommand<CreateMultipleAssetModel>(OnDelete);
            AddChipCommand = new RelayCommand<object>(OnAddChip);
            // Two delete-chip commands exist: DeleteChipCommand takes the tag and works on
            // SelectedAsset, while DeleteChipCommand1 takes the same object[] {chip, row} pair as
            // AddChipCommand.
            DeleteChipCommand = new RelayCommand<string>(OnRemoveTag);
            DeleteChipCommand1 = new RelayCommand<object>(OnDeleteChip);
            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);
            ScanChipCommand = new RelayCommand(OnScanChip);
            SaveCommand = new RelayCommand(OnSave);
            SaveAndFillFormCommand = new RelayCommand(OnSaveAndFillForm);
            CancelCommand = new RelayCommand(OnCancel);
        }

        /// <summary>
        /// Gets or sets the add chip command.
        /// </summary>
        public RelayCommand<object> AddChipCommand { get; set; }

        /// <summary>
        /// Gets or sets the add command.
        /// </summary>
        public RelayCommand AddCommand { get; set; }

        /// <summary>
        /// Gets or sets the list for assets to be created.
        /// </summary>
        public ObservableCollection<Model.Assets.Asset> AssetModels
        {
            get => _assetModels;
            set => SetProperty(ref _assetModels, value);
        }

        /// <summary>
        /// Gets or sets the value for barcode copy.
        /// </summary>
        public bool BarcodeCopy
        {
            get => _barcodeCopy;
            set => SetProperty(ref _barcodeCopy, value);
        }

        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// Gets or sets the CountBy value.
        /// </summary>
        public int? CountBy
        {
            get => _countBy;
            set => SetProperty(ref _countBy, value);
        }

        /// <summary>
        /// Gets or sets the list of assets.
        /// </summary>
        public ObservableCollection<CreateMultipleAssetModel> Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        /// <summary>
        /// Gets or sets the delete chip command.
        /// </summary>
        public RelayCommand<string> DeleteChipCommand { get; set; }

        /// <summary>
        /// Gets or sets the delete chip command.
        /// </summary>
        public RelayCommand<object> DeleteChipCommand1 { get; set; }

        /// <summary>
        /// Gets or sets the delete command.
        /// </summary>
        public RelayCommand<CreateMultipleAssetModel> DeleteCommand { get; set; }

        /// <summary>
        /// Gets or sets the value when has item selected.
        /// </summary>
        public bool HasItemSelected
        {
            get => _hasItemSelected;
            set => SetProperty(ref _hasItemSelected, value);
        }

        /// <summary>
        /// Gets a value indicating whether the value has been set.
        /// </summary>
        public bool HasSetQuantity
        {
            get => _hasSetQuantity;
            set => SetProperty(ref _hasSetQuantity, value);
        }

        /// <summary>
        /// Gets or sets the value for prefix.
        /// </summary>
        public string Prefix
        {
            get => _prefix;
            set => SetProperty(ref _prefix, value);
        }

        /// <summary>
        /// Gets or sets the value for quantity.
        /// </summary>
        public int Quantity
        {
            get => _quantity;
            set
            {
                SetProperty(ref _quantity, value);

                // Recomputed on every set, so 0 or a negative quantity clears HasSetQuantity and 1
                // or more sets it.
                HasSetQuantity = _quantity >= 1;
            }
        }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        public RelayCommand RefreshCommand { get; set; }

        /// <summary>
        /// Gets or sets the save and fill form command.
        /// </summary>
        public RelayCommand SaveAndFillFormCommand { get; set; }

        /// <summary>
        /// Gets or sets the save command.
        /// </summary>
        public RelayCommand SaveCommand { get; set; }

        /// <summary>
        /// Gets or sets the scan barcode command.
        /// </summary>
        public RelayCommand ScanBarcodeCommand { get; set; }

        /// <summary>
        /// Gets or sets the scan chip command.
        /// </summary>
        public RelayCommand ScanChipCommand { get; set; }

        /// <summary>
        /// Gets or sets the SelectedAsset.
        /// </summary>
        public CreateMultipleAssetModel SelectedAsset
        {
            get => _selectedAsset;
            set
            {
                SetProperty(ref _selectedAsset, value);

                // Keeps HasItemSelected in step with whether a row is selected.
                HasItemSelected = value != null;
            }
        }

        /// <summary>
        /// Gets or sets the value for serial number copy.
        /// </summary>
        public bool SerialNumberCopy
        {
            get => _serialNumberCopy;
            set => SetProperty(ref _serialNumberCopy, value);
        }

        /// <summary>
        /// Gets or sets the StartNumber value.
        /// </summary>
        public string StartNumber
        {
            get => _startNumber;
            set => SetProperty(ref _startNumber, value);
        }

        /// <summary>
        /// Event triggered when asset has been created.
        /// </summary>
        public event Action<ObservableCollection<Model.Assets.Asset>> Completed = e => { };

        /// <summary>
        ///     Event triggered when the assets are created and the form is to be filled for all of them.
        /// </summary>
        public event Action<string, IEnumerable<string>> NavigateToMassFillForm = (e, n) => { };

        /// <summary>
        /// Event triggered when barcode is scanned.
        /// </summary>
        public event Action ScanBarcode = () => { };

        /// <summary>
        /// Event triggered when chipId is scanned.
        /// </summary>
        public event Action ScanChip = () => { };

        /// <summary>
        /// Add chipId to SelectedAsset.
        /// </summary>
        /// <param name="tags">chipId's array object.</param>
        public void AddTag(params string[] tags)
        {
            // Does nothing without a selection or with null or empty tags. Unlike OnAddChip it
            // does not skip duplicates: ChipId {"A"} plus AddTag("A","B") gives {"A","A","B"}.
            if (SelectedAsset != null && tags != null && tags.Any())
            {
                if (SelectedAsset.ChipId == null)
                {
                    SelectedAsset.ChipId = new string[0];
                }

                var tagList = new List<string>(SelectedAsset.ChipId);

                tagList.AddRange(tags);

                // A new array is assigned rather than the old one changed, so the ChipId setter
                // runs and raises its change notification.
                SelectedAsset.ChipId = tagList.ToArray();
            }
        }

        /// <summary>
        /// Load an asset's info.
        /// </summary>
        /// <param name="firstAsset">Asset.</param>
        public void Load(Model.Assets.Asset firstAsset)
        {
            _firstAsset = firstAsset;

            // Clears any batch from a previous run of the modal.
            AssetModels = null;

            // Starts with one blank row; OnRefresh below pads it up to Quantity.
            Data = new ObservableCollection<CreateMultipleAssetModel>(new[]
            {
                new CreateMultipleAssetModel
                {
                    Barcode = string.Empty,
                    ChipId = new string[0],
                    Number = string.Empty,
                    SerialNumber = string.Empty
                }
            });

            // Defaults: two rows, step 1, no copying. With StartNumber empty, every row's number
            // is just Prefix, which is empty here, so saving fails the required-field check until
            // numbers are entered.
            Quantity = 2;
            Prefix = string.Empty;
            StartNumber = string.Empty;
            CountBy = 1;
            BarcodeCopy = false;
            SerialNumberCopy = false;

            // Runs last so the row count and numbers reflect the values reset just above.
            OnRefresh();
        }

        /// <summary>
        /// Remove chipId from SelectedAsset.
        /// </summary>
        /// <param name="tag">ChipId.</param>
        public void OnRemoveTag(string tag)
        {
            if (SelectedAsset != null && !string.IsNullOrEmpty(tag))
            {
                // With no chip list there is nothing to remove, so the list is only normalised to
                // an empty array.
                if (SelectedAsset.ChipId == null)
                {
                    SelectedAsset.ChipId = new string[0];

                    return;
                }

                var tagList = new List<string>(SelectedAsset.ChipId);

                // List.Remove drops only the first match, so a tag added twice through AddTag
                // leaves one copy behind.
                tagList.Remove(tag);

                SelectedAsset.ChipId = tagList.ToArray();
            }
        }

        /// <summary>
        /// Returns true when any row has a null or empty Number, meaning validation fails.
        /// </summary>
        private bool CheckRequiredFields()
        {
            return Data.Any(x => string.IsNullOrEmpty(x.Number));
        }

        /// <summary>
        /// Counts distinct non-null numbers against the row count, using exact, case-sensitive
        /// comparison. For example, "A1" and "a1" pass here and are caught by the trimmed,
        /// lower-cased check later in InternalSave.
        /// </summary>
        private bool HasDuplicateAssetNumber()
        {
            var numbers = Data
                .Select(x => x.Number)
                .Where(y => y != null)
                .Distinct();

            return numbers.ToArray().Length < Data.Count;
        }

        /// <summary>
        /// Shows an error and returns null when validation fails; otherwise returns what the
        /// service created. Service exceptions are not caught here; the callers hide the loading
        /// popup and pass them to the exception handler.
        /// </summary>
        private async Task<IAsset[]> InternalSave()
        {
            if (CheckRequiredFields())
            {
                await _alertService.ShowError(_translationService.Translate("AllrequiredfieldsneedtofilledoutbeforecreatingmultipleAssets"));

                return null;
            }

            if (HasDuplicateAssetNumber())
            {
                await _alertService.ShowError(_translationService.Translate("MultipleAssetsCannotHaveTheSameAssetNumber"));

                return null;
            }

            // The template is stamped before the loop so that every CreateNew call below receives
            // it with CurrentUser.TenantId as creator, current UTC dates and an empty status log.
            _firstAsset.CreatorId = CurrentUser.TenantId;
            _firstAsset.CreationDate = DateTime.UtcNow;
            _firstAsset.SetModifiedDate(DateTime.UtcNow);
            _firstAsset.StatusLog = new AssetStatus[0];

            AssetModels = new ObservableCollection<Model.Assets.Asset>();

            // One new asset per row, built from the template under its tenant, after which the
            // row's own fields overwrite barcode, chips, number and serial number.
            for (int i = 0; i < Data.Count; i++)
            {
                var newAsset = Model.Assets.Asset.CreateNew(_firstAsset.TenantId, _firstAsset);

                CreateMultipleAssetModel data = Data[i];

                newAsset.Barcode = data.Barcode;
                newAsset.ChipId = data.ChipId;
                newAsset.Number = data.Number;
                newAsset.SerialNumber = data.SerialNumber;

                AssetModels.Add(newAsset);
            }

            // A second duplicate check that ignores case and surrounding spaces, so "A1" and " a1
            // " collide. CheckRequiredFields has already ruled out null numbers, so ToLower is
            // never called on null here.
            int distinct = AssetModels
                .Select(x => x.Number.ToLower().Trim())
                .ToArray()
                .Distinct()
                .ToArray().Count();

            if (distinct != AssetModels.Count())
            {
                await _alertService.ShowError(_translationService.Translate("ThereAreDuplicateAssetNumbersPleaseReviewThemAndTryAgain"));

                return null;
            }

            // The proxy is picked according to the session's connected-services setting, and all
            // assets go to the service in a single call under the template's tenant.
            var service = _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices());

            var result = await service.CreateNew(_firstAsset.TenantId, AssetModels.ToArray());

            // Only the success path hides the loading popup here; the validation returns above
            // leave it as it is.
            await _loadingService.HideLoadingPopup();

            await _alertService.ShowSuccess(_translationService.Translate("AssetsCreatedSuccessfully"));

            return result;
        }

        private void OnAdd()
        {
            // The added blank row has null fields and is not counted in Quantity, so the next
            // refresh trims it away. Its null Number also blocks saving until it is filled.
            Data.Add(new CreateMultipleAssetModel());
        }

        private void OnAddChip(object parameter)
        {
            // The parameter must be an object[] holding the chip value at index 0 and the target
            // row at index 1. The chip value is turned into text with Convert.ToString.
            var values = (object[])parameter;

            var index = Data.IndexOf((CreateMultipleAssetModel)values[1]);

            var chip = Convert.ToString(values[0]);

            if (string.IsNullOrEmpty(chip))
            {
                return;
            }

            // A null or empty list is simply replaced by a one-element array.
            if (Data[index].ChipId == null || !Data[index].ChipId.Any())
            {
                Data[index].ChipId = new[] { chip };

                return;
            }

            // The same chip on the same row is ignored, so {"A"} plus "A" stays {"A"}.
            if (Data[index].ChipId.Contains(chip))
            {
                return;
            }

            var list = Data[index].ChipId.ToList();

            list.Add(chip);

            Data[index].ChipId = list.ToArray();
        }

        private void OnCancel()
        {
            AssetModels = null;

            _navigationService.GoBack();
        }

        /// <summary>
        /// Handles MultipleCompleted from the save-and-fill modal. It closes the modal first, then
        /// saves. On success it raises Completed and then NavigateToMassFillForm with the
        /// schedule's TemplateId and the new asset ids. A null result raises neither event.
        /// </summary>
        private async void OnCompleteSaveAndFillForm(AssetSchedule assetSchedule)
        {
            try
            {
                await _navigationService.GoBack();

                var result = await InternalSave();

                if (result != null)
                {
                    // The service results are cast to Model.Assets.Asset, so a differently typed
                    // element would throw here and reach the catch.
                    Completed(new ObservableCollection<Model.Assets.Asset>(result.Cast<Model.Assets.Asset>().ToArray()));

                    NavigateToMassFillForm(assetSchedule.TemplateId, result?.Select(x => x.Id));
                }
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();

                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private void OnDelete(CreateMultipleAssetModel asset)
        {
            // IndexOf returns -1 for a row not in Data, so such a request is ignored.
            int index = Data.IndexOf(asset);

            if (index > -1)
            {
                Data.RemoveAt(index);
            }
        }

        private async void OnDeleteChip(object parameter)
        {
            var values = (object[])parameter;

            // Uses the same object[] {chip, row} convention as OnAddChip.
            var index = Data.IndexOf((CreateMultipleAssetModel)values[1]);

            var chip = Convert.ToString(values[0]);

            if (Data[index].ChipId == null || string.IsNullOrEmpty(chip))
            {
                return;
            }

            if (!Data[index].ChipId.Contains(chip))
            {
                return;
            }

            var list = Data[index].ChipId.ToList();

            list.Remove(chip);

            Data[index].ChipId = list.ToArray();
        }

        /// <summary>
        /// Matches the row count to Quantity. For example, 1 row with Quantity 3 adds 2 blank rows,
        /// and 5 rows with Quantity 2 removes the last 3. A Quantity of 0 or less removes every
        /// row. The rows that stay keep their chips.
        /// </summary>
        private void OnRefresh()
        {
            if (Data.Count < Quantity)
            {
                for (int i = Data.Count; i < Quantity; i++)
                {
                    Data.Add(new CreateMultipleAssetModel());
                }
            }
            else if (Data.Count > Quantity)
            {
                // The counter only counts removals; each pass removes the current last row.
                for (int i = Data.Count; i > Quantity; i--)
                {
                    Data.RemoveAt(Data.Count - 1);
                }
            }

            // Recomputes numbers for every row, overwriting numbers typed by hand, and barcodes or
            // serials too when their copy flags are on.
            RefreshAssetNumbers();
        }

        private async void OnSave()
        {
            try
            {
                var result = await InternalSave();

                if (result != null)
                {
                    // Completed is raised before navigating back, so subscribers get the new
                    // assets while this view is still current.
                    Completed(new ObservableCollection<Model.Assets.Asset>(result.Cast<Model.Assets.Asset>().ToArray()));

                    await _navigationService.GoBack();
                }
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();

                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private async void OnSaveAndFillForm()
        {
            // Filling a form needs a schedule, so a template without schedules stops here with an
            // error.
            if (_firstAsset.Schedules == null || !_firstAsset.Schedules.Any())
            {
                await _alertService.ShowError(_translationService.Translate("ThisAssetDoesNotHaveAnySchedule"));

                return;
            }

            _saveAndFillFormViewModel.Load(_firstAsset);
            // The shared modal view model is reused, so the handler is detached before being
            // attached again; otherwise opening the modal twice would run
            // OnCompleteSaveAndFillForm twice per save.
            _saveAndFillFormViewModel.MultipleCompleted -= OnCompleteSaveAndFillForm;
            _saveAndFillFormViewModel.MultipleCompleted += OnCompleteSaveAndFillForm;
            ((SaveAndFillFormViewModel)_saveAndFillFormViewModel).IsMultiple = true;

            // The injected instance must be the concrete SaveAndFillFormViewModel, or these casts
            // throw. With IsMultiple set, the modal's save raises MultipleCompleted instead of
            // Completed.
            await _navigationService.NavigateModalAsync("SaveAndFillFormView", (SaveAndFillFormViewModel)_saveAndFillFormViewModel, true);
        }

        private void OnScanBarcode()
        {
            // Only raises the event; the actual scanning is left to whoever subscribes.
            ScanBarcode();
        }

        private void OnScanChip()
        {
            ScanChip();
        }

        /// <summary>
        /// Example: Prefix "A-", StartNumber "007", CountBy 5 gives numberSize 3. Row 0 gets 7,
        /// padded to "A-007"; row 1 gets "A-012"; row 2 gets "A-017". A StartNumber that is not an
        /// integer, such as "X1", leaves value empty, so every row gets only Prefix.
        /// </summary>
        private void RefreshAssetNumbers()
        {
            var numberSize = string.IsNullOrEmpty(StartNumber) ? 0 : StartNumber.Length;

            for (int i = 0; i < Data.Count; i++)
            {
                string value = string.Empty;

                if (CountBy != null && !string.IsNullOrEmpty(StartNumber) && int.TryParse(StartNumber, out int start))
                {
                    // Because CountBy is int?, the sum is int? and its text is the plain decimal
                    // value.
                    value = (start + (i * CountBy)).ToString();

                    // Padding only widens to the StartNumber's length and never cuts: start "99"
                    // with step 1 gives "100" for row 1.
                    if (value.Length < numberSize)
                    {
                        value = value.PadLeft(numberSize, '0');
                    }
                }

                Data[i].Number = Prefix + value;

                // With a copy flag on, the barcode or serial number is overwritten with the same
                // text as the number; with it off, the existing value is left untouched.
                if (BarcodeCopy)
                {
                    Data[i].Barcode = Prefix + value;
                }

                if (SerialNumberCopy)
                {
                    Data[i].SerialNumber = Prefix + value;
                }
            }
        }
    }
}
