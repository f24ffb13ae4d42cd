/*
 * Builds a PDF label for a set of assets and opens it. A caller sets AssetIds and TenantId before
 * running GenerateLabelCommand. OnGenerateLabel then loads those assets, fills in attribute
 * definitions they lack through ResolveAttributesReferences, and passes them with the chosen
 * template to the label report service. It writes the returned bytes to a timestamped file in the
 * application temp directory, opens that file and navigates back. Errors go to the exception
 * handler, and the loading popup is hidden in the finally block.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.CustomReport.Aldato;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Reports.CustomReport.Aldato;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    /// <summary>
    /// Represents the generate label view model.
    /// </summary>
    public class GenerateLabelViewModel : ViewModel, IGenerateLabelViewModel
    {
        #region private fields

        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Nothing in this class assigns this field except the AssetIds setter, so it must be set
        /// before the generate command runs.
        /// </summary>
        private string[] _assetIds;
        private ILoadingService _loadingService;
        private IdNameValueObject _selectedLabelSize;
        private string _tenantId;

        #endregion private fields

        #region public constructors

        /// <summary>
        /// Initializes a new instance of <see cref="GenerateLabelViewModel"/> class.
        /// </summary>
        /// <param name="applicationManager">Instance of <see cref="IApplicationManager"/>.</param>
        /// <param name="currentSessionService">Instance of <see cref="ICurrentSessionService"/> service.</param>
        /// <param name="domainServiceProxy">Instance of <see cref="IDomainServiceProxy"/>.</param>
        /// <param name="exceptionHandlerService">Instance of <see cref="IExceptionHandlerService"/> service.</param>
        /// <param name="navigationService">Instance of <see cref="INavigationService"/>.</param>
        /// <param name="loadingService">Instance of <see cref="ILoadingService"/>.</param>
        public GenerateLabelViewModel(
            IApplicationManager applicationManager,
            ICurrentUser currentUser,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            INavigationService navigationService,
            ILoadingService loadingService)
            : base(currentUser)
        {
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));

            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));

            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));

            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));

            GenerateLabelCommand = new RelayCommand(OnGenerateLabel);

            // The first entry, the short 108mm template, is the default. LabelSizes builds new
            // objects on every read, so this selection is not the same instance as the items of a
            // later read.
            SelectedLabelSize = LabelSizes.First();
        }

        #endregion public constructors

        #region public properties

        /// <summary>
        /// Gets or sets the asset ids.
        /// </summary>
        public string[] AssetIds
        {
            get => _assetIds;
            set => SetProperty(ref _assetIds, value);
        }

        /// <summary>
        /// Gets or sets the generate label command.
        /// </summary>
        public RelayCommand GenerateLabelCommand { get; set; }

        /// <summary>
        /// Gets the label sizes available options.
        /// </summary>
        public List<IdNameValueObject> LabelSizes
        {
            get
            {
                // Id is the report template file name that OnGenerateLabel sends as TemplateName.
                // Name is the text shown to the user.
                return new List<IdNameValueObject>
                {
                    IdNameValueObject.CreateNew("AldatoLabel.trdp", "108mm (short)"),
                    IdNameValueObject.CreateNew("AldatoLabel_219mm.trdp", "219mm (long)")
                };
            }
        }

        /// <summary>
        /// Gets the selected label size.
        /// </summary>
        public IdNameValueObject SelectedLabelSize
        {
            get => _selectedLabelSize;
            set => SetProperty(ref _selectedLabelSize, value);
        }

        /// <summary>
        /// Gets or sets the tenant id.
        /// </summary>
        public string TenantId
        {
            get => _tenantId;
            set => SetProperty(ref _tenantId, value);
        }

        #endregion public properties

        #region private methods

        private async void OnGenerateLabel()
        {
            try
            {
                await _loadingService.ShowLoadingPopup();

                // The asset proxy is chosen from the current application mode. Assets come from
                // the TenantId property rather than the current user's tenant.
                var assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.CurrentApplicationMode.Mode)
                    .GetByIds(TenantId, AssetIds, true, false, false);

                // This must finish before the parameters are built, because the report receives
                // the same asset objects and reads their attribute definitions.
                await ResolveAttributesReferences(assets);

                // TimeZoneOffset is the local standard offset in minutes with its sign flipped:
                // UTC+2 gives 120, which becomes -120. BaseUtcOffset leaves out daylight saving.
                // The int cast applies to TotalMinutes before the multiplication. If
                // SelectedLabelSize is null, reading Id throws and the catch handles it.
                AldatoLabelReportInputParameters parameters = new AldatoLabelReportInputParameters()
                {
                    Assets = assets,
                    OutputFormat = Ignite.Jobs.Reporting.ReportOutputFormat.pdf,
                    DateFormatPreference = _currentSessionService.GetDateFormatPreference(),
                    TimeZoneOffset = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes * -1,
                    TemplateName = SelectedLabelSize.Id
                };

                // The report is always generated through the proxy created with
                // useConnectedServices false, whatever the session setting.
                byte[] fileContent = await _domainServiceProxy.GetServiceProxy<IAldatoLabelReportDomainService>(useConnectedServices: false)
                     .Generate(TenantId, parameters);

                // The name has one-second resolution. Two labels made in the same second share a
                // path, and File.WriteAllBytes overwrites the earlier file.
                var fileName = $"LABEL_{DateTime.Now:yyyyMMdd_HHmmss}.PDF";

                var filePath = Path.Combine(_applicationManager.ApplicationTempDirectory, fileName);

                // Creates the temp directory if it is missing, because WriteAllBytes does not
                // create folders.
                if (!Directory.Exists(_applicationManager.ApplicationTempDirectory))
                {
                    Directory.CreateDirectory(_applicationManager.ApplicationTempDirectory);
                }

                File.WriteAllBytes(filePath, fileContent);

                await _applicationManager.OpenFile(new Uri(filePath, UriKind.Relative));

                // Navigation happens only after the file has opened. On any exception the modal
                // stays open and the finally block still hides the popup.
                await _navigationService.GoBack();

            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Fills in the Attribute of each asset attribute that arrived without one. It matches by
        /// the asset attribute's Id, first against the shared MainContentsViewModel.Attributes list
        /// and then through the attribute domain service. The assets are changed in place, and
        /// those already holding an Attribute are left untouched.
        /// </summary>
        private async Task ResolveAttributesReferences(IAsset[] assets)
        {
            foreach (var asset in assets)
            {
                // Null assets and assets without attributes are skipped rather than failing the
                // whole label.
                if (asset == null || asset.Attributes == null)
                {
                    continue;
                }

                foreach (var assetAttribute in asset.Attributes)
                {
                    if (assetAttribute.Attribute == null)
                    {
                        Attribute attribute = MainContents.MainContentsViewModel.Attributes
                            .FirstOrDefault(n => n.Id == assetAttribute.Id);

                        if (attribute == null)
                        {
                            // The service call runs only on a cache miss, so a batch of assets
                            // sharing uncached attributes makes one call per occurrence. The
                            // result is not added to the cache.
                            attribute = (Attribute)await _domainServiceProxy.GetServiceProxy<IAttributeDomainService>(
                                _currentSessionService.GetUseConnectedServices()).GetById(assetAttribute.Id);
                        }

                        assetAttribute.Attribute = attribute;
                    }
                }
            }
        }

        #endregion private methods
    }
}
