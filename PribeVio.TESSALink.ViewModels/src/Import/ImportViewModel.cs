/*
 * Lets a user pick an Excel or zip file, verify it with the domain service for the selected import
 * type, review the counts and errors, and then commit the verified data. SelectFileCommand runs
 * OnSelect, which calls ReadFile. ReadFile checks that the tenant record exists, wraps the bytes
 * as a zip archive or a stream, and calls VerifyImport. UpdateStatus then sets the counts and
 * AbleToImport, which enables ImportCommand. OnImport passes the stored ImportResult to the
 * matching service's Import. ImportResult is the state shared between verification and import, and
 * it is cleared by cancelling, by changing the selected type, by a failed verification and by a
 * finished import. The list of import types offered is filtered by the user's permissions.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Import;
using PribeVio.TESSALink.Domain.Import.Assets;
using PribeVio.TESSALink.Domain.Import.AssetTemplates;
using PribeVio.TESSALink.Domain.Import.Attributes;
using PribeVio.TESSALink.Domain.Import.Customers;
using PribeVio.TESSALink.Domain.Import.Forms;
using PribeVio.TESSALink.Domain.Import.FormTemplates;
using PribeVio.TESSALink.Domain.Import.Locations;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Shared;

namespace PribeVio.TESSALink.ViewModels.Import
{
    public class ImportViewModel : ViewModel, IImportViewModel
    {
        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly IAssetImportDomainService _assetImportDomainService;
        private readonly IAssetTemplateImportDomainService _assetTemplateImportDomainService;
        private readonly IAttributeImportDomainService _attributeImportDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly ICustomerImportDomainService _customerImportDomainService;
        private readonly IFormImportDomainService _formImportDomainService;
        private readonly IFormTemplateImportDomainService _formTemplateImportDomainService;
        private readonly ILocationImportDomainService _locationImportDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITranslationService _translationService;
        /// <summary>
        /// This flag is what ImportCommand's can-execute predicate reads.
        /// </summary>
        private bool _ableToImport;
        private ObservableCollection<string> _errorMessages;
        private int _excludedCount;
        private bool _hasErrors;
        private bool _hasResult;
        private int _includedCount;
        private ILoadingService _loadingService;
        private ImportTypes _selectedImportTypes;
        private int _totalCount;

        public ImportViewModel(
            ILocationImportDomainService locationImportDomainService,
            IAssetImportDomainService assetImportDomainService,
            ICustomerImportDomainService customerImportDomainService,
            IAssetTemplateImportDomainService assetTemplateImportDomainService,
            IAttributeImportDomainService attributeImportDomainService,
            IFormImportDomainService formImportDomainService,
            IFormTemplateImportDomainService formTemplateImportDomainService,
            IApplicationManager applicationManager,
            ITranslationService translationService,
            ICurrentUser currentUser,
            ILoadingService loadingService,
            IAlertService alertService,
            ITenantDomainService tenantDomainService) : base(currentUser)
        {
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            _locationImportDomainService = locationImportDomainService ?? throw new TESSALinkException(nameof(locationImportDomainService));
            _assetImportDomainService = assetImportDomainService ?? throw new TESSALinkException(nameof(assetImportDomainService));
            _customerImportDomainService = customerImportDomainService ?? throw new TESSALinkException(nameof(customerImportDomainService));
            _assetTemplateImportDomainService = assetTemplateImportDomainService ?? throw new TESSALinkException(nameof(assetTemplateImportDomainService));
            _formImportDomainService = formImportDomainService ?? throw new TESSALinkException(nameof(formImportDomainService));
            _formTemplateImportDomainService = formTemplateImportDomainService ?? throw new TESSALinkException(nameof(formTemplateImportDomainService));
            _attributeImportDomainService = attributeImportDomainService ?? throw new TESSALinkException(nameof(attributeImportDomainService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));

            SelectFileCommand = new RelayCommand(OnSelect);
            // Import is only executable while AbleToImport is true. The setter of AbleToImport
            // raises RaiseCanExecuteChanged so bound controls refresh.
            ImportCommand = new RelayCommand(OnImport, () => AbleToImport);
            CancelCommand = new RelayCommand(OnCancel);
        }

        public bool AbleToImport
        {
            get => _ableToImport;
            set
            {
                SetProperty(ref _ableToImport, value);
                // This needs ImportCommand to exist already, and the constructor creates it before
                // any code can set this property.
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// A new collection is built on every read, so it reflects the permissions held at the time
        /// of the read.
        /// </summary>
        public ObservableCollection<ImportTypes> AvailableImportTypes => GenerateAvailableImportTypes();
        public RelayCommand CancelCommand { get; set; }
        public RelayCommand CreateTemplateCommand { get; set; }

        public ObservableCollection<string> ErrorMessages 
        {
            get => _errorMessages;
            set => SetProperty(ref _errorMessages, value);
        }

        public int ExcludedCount
        {
            get => _excludedCount;
            set => SetProperty(ref _excludedCount, value);
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        public bool HasResult
        {
            get => _hasResult;
            set => SetProperty(ref _hasResult, value);
        }

        public RelayCommand ImportCommand { get; set; }
        /// <summary>
        /// This holds the verified result between ReadFile and OnImport.
        /// </summary>
        public IImportResult ImportResult { get; set; }

        public int IncludedCount
        {
            get => _includedCount;
            set => SetProperty(ref _includedCount, value);
        }

        public ImportTypes SelectedImportTypes
        {
            get => _selectedImportTypes;
            set
            {
                // ClearResult runs only when the value actually changes, and before the new value
                // is stored. A result verified for one type therefore can't be imported under
                // another.
                if (_selectedImportTypes != value) ClearResult();
                SetProperty(ref _selectedImportTypes, value);
            }
        }

        public RelayCommand SelectFileCommand { get; set; }

        public int TotalCount
        {
            get => _totalCount;
            set => SetProperty(ref _totalCount, value);
        }

        public async void Load()
        {
            HasResult = false;
            AbleToImport = false;

            // The value -1 marks the counts as not yet produced by any verification.
            IncludedCount = -1;
            ExcludedCount = -1;
            TotalCount = -1;
        }

        private void ClearResult()
        {
            // ErrorMessages is null until a verification reports errors, hence the
            // null-conditional. The counts are left as they were.
            ErrorMessages?.Clear();
            ImportResult = null;
            HasResult = false;
            AbleToImport = false;
        }

        private ObservableCollection<ImportTypes> GenerateAvailableImportTypes()
        {
            var importTypes = new ObservableCollection<ImportTypes>(Enum.GetValues(typeof(ImportTypes)).Cast<ImportTypes>());

            // The loop walks backwards so that RemoveAt doesn't shift entries that have not been
            // checked yet.
            for (int x = importTypes.Count - 1; x >= 0; x--)
            {
                var importType = importTypes[x];
                // Underscores become hyphens and the name is lowercased. For example,
                // Asset_Template needs "import:asset-template" and Form needs "import:form".
                var privilege = $"import:{importType.ToString().Replace("_", "-").ToLower()}";

                if (!HasPermission(privilege))
                    importTypes.RemoveAt(x);
            }

            return importTypes;
        }

        private void OnCancel() => ClearResult();

        private async void OnImport()
        {
            // Without a verified result, nothing happens and no popup is shown.
            if (ImportResult == null) return;

            await _loadingService.ShowLoadingPopup();

            // The stored result is cast to the result type of the selected import type; a change
            // of selection after verification clears the stored result.
            try
            {
                // The stored result is cast to the result type of the selected import type; a change
                // of selection after verification clears the stored result.
                switch (SelectedImportTypes)
                {
                    case ImportTypes.Asset:
                        await _assetImportDomainService.Import(_currentUser.TenantId, ImportResult as ImportResult<AssetImport>);
                        break;
                    case ImportTypes.Customer:
                        await _customerImportDomainService.Import(_currentUser.TenantId, ImportResult as ImportResult<TenantImport>);
                        break;
                    case ImportTypes.Location:
                        await _locationImportDomainService.Import(_currentUser.TenantId, ImportResult as ImportResult<LocationImport>);
                        break;
                    case ImportTypes.Asset_Template:
                        await _assetTemplateImportDomainService.Import(_currentUser.TenantId, ImportResult as ImportResult<AssetTemplateImport>);
                        break;
                    case ImportTypes.Attribute:
                        await _attributeImportDomainService.Import(_currentUser.TenantId, ImportResult as ImportResult<AttributeImport>);
                        break;
                    case ImportTypes.Form:
                        await _formImportDomainService.Import(_currentUser.TenantId, ImportResult as ImportResult<FormImport>);
                        break;
                    case ImportTypes.Form_Template:
                        await _formTemplateImportDomainService.Import(_currentUser.TenantId, ImportResult as ImportResult<FormTemplateImport>);
                        break;
                }

                // Clearing afterwards sets ImportResult to null and AbleToImport to false, so the
                // same result can't be committed again.
                ClearResult();
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowSuccess("Import completed successfully");
            }
            catch (Exception ex)
            {
                // The popup is hidden in each branch instead of in a finally block, so it must
                // close here before the error alert appears.
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(
                    "An error ocurred on file import." + Environment.NewLine + Environment.NewLine +
                    "Error: " + ex.Message + ".");
            }
        }

        private void OnSelect()
        {
            // The dialog filter is a description and a pattern list separated by "|". It offers
            // .xls, .xlsx and .zip files.
            var file = _applicationManager.OpenFileDialog(
                _translationService.Translate("ExcelWorksheets") + 
                " or " + _translationService.Translate("ZipFiles") + " (*.xls;*.xlsx;*.zip)|*.xls;*.xlsx;*.zip");

            // A null file or a file without bytes leaves the current state untouched.
            if (file?.FileArray != null)
            {
                if (ErrorMessages != null) ErrorMessages.Clear();
                ReadFile(file);
            }
        }

        /// <summary>
        /// OnSelect doesn't await this method, so every exception has to be caught inside it.
        /// Verification finishes after OnSelect has already returned.
        /// </summary>
        private async void ReadFile(TempAttachment file)
        {
            await _loadingService.ShowLoadingPopup();

            try
            {
                // Verification needs the tenant record stored locally. If it is missing, the
                // exception thrown here reaches the catch below and is shown as a validation
                // error.
                if (await _tenantDomainService.GetById(CurrentUser.TenantId) == null)
                    throw new Exception(_translationService.Translate("Initialsyncnotcompleted.Pleasesyncbeforecontinuing"));

                var fileStream = new MemoryStream(file.FileArray);

                object importData;

                // The comparison is exact, so only a lowercase ".zip" is opened as an archive.
                // Every other extension, ".xls" and ".xlsx" included, passes the raw MemoryStream
                // on.
                if (Path.GetExtension(file.FileName).Equals(".zip"))
                {
                    try
                    {
                        importData = new ZipArchive(fileStream, ZipArchiveMode.Read);
                    }
                    catch (Exception ex)
                    {
                        // The file name is added to the message and the original exception is kept
                        // as the inner exception. The outer catch then reports the failure.
                        throw new TESSALinkException("An error ocurred while unzipping file: " + file.FileName, ex);
                    }
                }
                else importData = fileStream;

                IImportResult importResult = null;

                // Each service receives importData as an object, either a ZipArchive or a
                // MemoryStream, and returns its own result type behind IImportResult.
                switch (SelectedImportTypes)
                {
                    case ImportTypes.Asset:
                        importResult = await _assetImportDomainService.VerifyImport(_currentUser.TenantId, importData);
                        break;
                    case ImportTypes.Customer:
                        importResult = await _customerImportDomainService.VerifyImport(_currentUser.TenantId, importData);
                        break;
                    case ImportTypes.Location:
                        importResult = await _locationImportDomainService.VerifyImport(_currentUser.TenantId, importData);
                        break;
                    case ImportTypes.Asset_Template:
                        importResult = await _assetTemplateImportDomainService.VerifyImport(_currentUser.TenantId, importData);
                        break;
                    case ImportTypes.Attribute:
                        importResult = await _attributeImportDomainService.VerifyImport(_currentUser.TenantId, importData);
                        break;
                    case ImportTypes.Form:
                        importResult = await _formImportDomainService.VerifyImport(_currentUser.TenantId, importData);
                        break;
                    case ImportTypes.Form_Template:
                        importResult = await _formTemplateImportDomainService.VerifyImport(_currentUser.TenantId, importData);
                        break;
                }

                if (importResult != null)
                {
                    // A non-null result becomes the stored ImportResult that OnImport later casts
                    // and commits.
                    HasResult = true;
                    ImportResult = importResult;
                }

                if (HasResult) UpdateStatus(importResult);

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                // A failed verification drops any stored result, so ImportCommand is disabled.
                ClearResult();
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(
                    "An error ocurred on file validation." + Environment.NewLine + Environment.NewLine +
                    "Error: " + ex.Message);
            }
        }

        private void UpdateStatus(IImportResult importResult)
        {
            IncludedCount = importResult.AddedCount;
            ExcludedCount = importResult.ExcludedCount;
            // For example, AddedCount 8 and ExcludedCount 2 give TotalCount 10 and enable import.
            // An AddedCount of 0 keeps import disabled whatever is excluded.
            TotalCount = IncludedCount + ExcludedCount;
            AbleToImport = IncludedCount > 0;

            // The collection is replaced only when the result carries messages. Otherwise the one
            // OnSelect cleared stays in place.
            if (importResult.ErrorMessages != null && importResult.ErrorMessages.Length > 0)
            {
                ErrorMessages = new ObservableCollection<string>(importResult.ErrorMessages);
            }
        }
    }
}
