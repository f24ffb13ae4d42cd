/*
 * Produces a report listing assets that share an asset number. Generate filters assets with
 * AssetReportUtils.BuildSearchExpression and searches them through the asset service. It turns the
 * results into a report model and renders that model through the inherited Report, using a fixed
 * template and data source name. The model's header fields come from GetReportStandardData, which
 * gathers the user's date format, a file-repository SAS token, the theme template's logos and the
 * tenant's page-number flags.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.AssetReport;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using PribeVio.TESSALink.Model.Reports.AssetReports.DuplicateAsset;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.Safety.DuplicateAsset
{
    public class DuplicatedAssetNumberReportDomainService : ReportDomainService<IAssetReportInputParameter>, IDuplicatedAssetNumberReportDomainService
    {
        /// <summary>
        /// Name under which the model is registered in the report data source.
        /// </summary>
        private const string dataSourceName = "DuplicatedAssetNumbersReport";

        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        /// <summary>
        /// The asset, theme, user-preference and tenant-preference services are required; a null
        /// one throws TESSALinkException. Application options are read once, here.
        /// </summary>
        public DuplicatedAssetNumberReportDomainService(IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IApplicationContext applicationContext, IAssetDomainService assetDomainService, IThemeDomainService themeDomainService, IUserPreferencesDomainService userPreferencesDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            TemplateFileName = "DuplicatedAssetNumbersReport.docx";
            _currentUser = currentUser;
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
        }

        public override async Task<byte[]> Generate(string tenantId, IAssetReportInputParameter inputParameter)
        {
            var criteria = AssetReportUtils.BuildSearchExpression(inputParameter);
            var assets = await _assetDomainService.Search(tenantId, criteria, true);
            // The current user's name is shown as the person who ran the report. The template id
            // comes from the input, so a caller can pick a theme template.
            var model = await ConvertToReportData(tenantId, _currentUser.Name, assets, inputParameter.ReportTemplateId);
            var ds = ReportDataSource.CreateNew(dataSourceName, inputParameter, model);
            // Renders with the TemplateFileName set in the constructor and the output format
            // requested in the input.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, ds);
        }

        private async Task<DuplicatedAssetNumberModel> ConvertToReportData(string tenantId, string userName, Model.Assets.IAsset[] assets, string reportTemplateId)
        {
            (string dateFormat, string sasToken, string headerLogo, string footerLogo, bool showReportPageNumber, bool showReportTotalPages) = await GetReportStandardData(tenantId, reportTemplateId);

            // Header fields are filled before the asset check, so a search with no results still
            // produces a dated report with logos and no rows. A logo becomes a URL only when the
            // template supplies its internal name. Date is the current UTC time in the user's
            // format.
            var model = new DuplicatedAssetNumberModel()
            {
                HeaderImage = headerLogo != null ? AssetReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, headerLogo, sasToken) : null,
                FooterImage = footerLogo != null ? AssetReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, footerLogo, sasToken) : null,
                ShowPageNumber = showReportPageNumber,
                ShowTotalPages = showReportTotalPages,
                Date = System.DateTime.UtcNow.ToString(dateFormat),
                PerformBy = userName
            };

            if (assets == null || assets.Length == 0)
            {
                return model;
            }

            var result = new System.Collections.Generic.List<DuplicatedAssetNumberModelCatalog>();

            // Assets are grouped by number, groups of one are dropped and the rest are sorted by
            // number. For numbers A1, A1, B2, C3, C3, C3 the rows are the two A1 assets, then the
            // three C3 assets. Assets with a null number form one group, which is kept when it has
            // two or more members and sorts first.
            var assetGroups = assets.GroupBy(x => x.Number).Select(x => new { Key = x.Key, Assets = x.ToArray() }).Where(x => x.Assets.Count() > 1).OrderBy(x => x.Key);
            foreach (var assetGroup in assetGroups)
            {
                // Each item is cast to the concrete Asset type, so an IAsset of any other type
                // throws InvalidCastException.
                foreach (Model.Assets.Asset asset in assetGroup.Assets)
                {
                    // Location and Owner must be loaded on each asset, since their names are read
                    // directly.
                    var assetMissing = new DuplicatedAssetNumberModelCatalog()
                    {
                        AssetId = asset.Id,
                        SerialNumber = asset.SerialNumber,
                        AssetNumber = asset.Number,
                        LocationId = asset.LocationId,
                        Location = asset.Location.Name,
                        OwnerId = asset.OwnerId,
                        Owner = asset.Owner.Name
                    };

                    result.Add(assetMissing);
                }
            }
            // When no number is duplicated, the catalog is an empty array, while the early return
            // above leaves it unset.
            model.DuplicatedAssetNumberModelCatalog = result.ToArray();
            return model;
        }

        private async Task<(string dateFormat, string sasToken, string headerLogo, string footerLogo, bool showReportPageNumber, bool showReportTotalPages)> GetReportStandardData(string tenantId, string reportTemplateId)
        {
            //Get user Date Format Preference
            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            var dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            //get sasToken to access files in FileRepository
            var fileRepository = UnitOfWork.GetFileRepository<File>();
            // A new SAS token is generated for each report, and the same token serves both the
            // header and footer URLs.
            var sasToken = fileRepository.GenerateSasToken();

            var theme = await _themeDomainService.GetCurrent(tenantId);
            var preferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            // A given template id is matched exactly; without one, the theme's default template is
            // used. A result of null from either lookup leaves the report without logos.
            var selectedTemplate = !string.IsNullOrEmpty(reportTemplateId) ?
                                    theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) :
                                    theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            // When a template is found, both of its logos are dereferenced, so each must be
            // present. The page flags come from tenant preferences, not from the user's.
            return (dateFormat,
                sasToken,
                selectedTemplate?.ReportHeaderLogo.InternalName,
                selectedTemplate?.ReportFooterLogo.InternalName,
                preferences.ShowReportPageNumber,
                preferences.ShowReportTotalPages);
        }
    }
}
