/*
 * Builds the certificate-check flag spreadsheet for a tenant. It searches the flags that match the
 * input's tenant and date range, loads the flagged assets in batches, narrows them by the input's
 * asset criteria, and turns each asset and flag pair into one report row. Generate runs these
 * steps in order. ConvertToReportData adds the header image, report date and paging settings,
 * which GetReportStandardData gathers from user preferences, the tenant's current theme and tenant
 * preferences. The finished model goes to the inherited Report as a single named data source,
 * filled into an xlsx template.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.AssetReport;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.Reports.CertCheckFlag;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CertCheckFlagReport
{
    public class CertCheckFlagReportDomainService : ReportDomainService<ICertCheckFlagReportInputParameters>, ICertCheckFlagReportDomainService
    {
        /// <summary>
        /// Name the row model is registered under through ReportDataSource.CreateNew when the
        /// template is filled.
        /// </summary>
        const string dataSourceName = "CertCheckReportFlag";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICertCheckDomainService _certCheckDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        public CertCheckFlagReportDomainService(IReport report,
            ICurrentUser currentUser,
            IFileDomainService fileDomainService,
            IApplicationContext applicationContext,
            IAssetDomainService assetDomainService,
            IThemeDomainService themeDomainService,
            ICertCheckDomainService certCheckDomainService,
            IUserPreferencesDomainService userPreferencesDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService)
            : base(applicationContext,
                  report,
                  fileDomainService, currentUser)
        {
            // TemplateFileName is an inherited property that Generate passes to Report.Generate,
            // so it is set here before any report can be produced.
            TemplateFileName = "CertCheckReportFlag.xlsx";
            _currentUser = currentUser;
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            // Each of the five injected domain services is rejected when null, throwing
            // TESSALinkException with the parameter name, so a missing dependency fails at
            // construction rather than partway through a report.
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _certCheckDomainService = certCheckDomainService ?? throw new TESSALinkException(nameof(certCheckDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
        }

        /// <summary>
        /// Returns the bytes of the generated xlsx file: flag search, batched asset load, asset
        /// filtering, row model, then template fill.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ICertCheckFlagReportInputParameters inputParameter)
        {
            var searchExp = CertCheckFlagReportUtils.BuildSearchExpression(tenantId, inputParameter);
            var certCheckFlags = await _certCheckDomainService.Search(searchExp);

            var assets = new List<IAsset>();
            IAsset[] filteredAsset = null;

            // With no flags, filteredAsset stays null and the report is still produced with its
            // header data but no rows, because ConvertToReportData returns early.
            if (certCheckFlags.Length > 0)
            {
                // Asset ids are taken from the flags 200 at a time; for example, 450 flags give
                // three GetByIds calls at offsets 0, 200 and 400, covering 200, 200 and 50 ids.
                for (int current = 0, pageSize = 200, totalCount = certCheckFlags.Count(); current < totalCount; current += pageSize)
                {
                    var batch = await _assetDomainService.GetByIds(tenantId, certCheckFlags.Select(c => c.AssetId).Skip(current).Take(pageSize).ToArray(), true);
                    assets.AddRange(batch);
                }

                // Asset criteria are applied only after loading, because the flag search itself
                // narrows by tenant and date alone.
                filteredAsset = CertCheckFlagReportUtils.AssetFilter(inputParameter, assets.ToArray());
            }

            var certCheckReportModel = await ConvertToReportData(tenantId, filteredAsset, inputParameter.ReportTemplateId, certCheckFlags, inputParameter.ScheduleName);
            var dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, certCheckReportModel);
            return await Report.Generate(tenantId, TemplateFileName, ReportOutputFormat.xlsx, new IReportDataSource[] { dataSource });
        }

        /// <summary>
        /// Fills the model's header fields, then adds one row for every pairing of a listed asset
        /// with one of its flags.
        /// </summary>
        private async Task<CertCheckFlagModel> ConvertToReportData(string tenantId, IAsset[] assets, string reportTemplateId, ICertCheckFlag[] certCheckFlag, string scheduledName)
        {
            var (dateFormat, sasToken, headerLogoInternalName, footerLogoInternalName, showPageNumbers, showTotalPages) = await GetReportStandardData(tenantId, reportTemplateId);
            // HeaderImage is set only when the chosen template has a header logo; its URL combines
            // the file repository base URL, tenant, logo name and SAS token. ReportDate is the
            // current UTC time in the user's format, and IsScheduling is true whenever a schedule
            // name is given.
            var certCheckFlagReportModel = new CertCheckFlagModel { HeaderImage = headerLogoInternalName != null ? AssetReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, headerLogoInternalName, sasToken) : null, ShowPageNumber = showPageNumbers, ShowTotalPages = showTotalPages, ReportDate = DateTime.UtcNow.ToString(dateFormat), IsScheduling = !string.IsNullOrEmpty(scheduledName), ScheduleName = scheduledName };

            // Null or empty assets return the model with the row array left unset.
            if (assets == null || assets.Length == 0)
                return certCheckFlagReportModel;

            var certCheckFlagReportModelAssets = new List<CertCheckFlagModelAsset>();
            foreach (var asset in assets)
            {
                // Scans every flag for each asset; an asset with three flags yields three rows
                // that repeat its asset columns with each flag's own comments and contact.
                var certChecks = certCheckFlag.Where(c => c.AssetId.Equals(asset.Id));

                foreach (var certCk in certChecks)
                {
                    // Expiration is blank when the asset has no next due date; Contact joins the
                    // flag's email and phone with one space.
                    certCheckFlagReportModelAssets.Add(new CertCheckFlagModelAsset
                    {
                        Number = asset.Number,
                        Description = asset.Description,
                        Comments = certCk.Comments,
                        Owner = asset.Owner.Name,
                        Location = asset.Location.Name,
                        Expiration = asset.NextDueDate.HasValue ? asset.NextDueDate.Value.ToString(dateFormat) : string.Empty,
                        Contact = certCk.EmailAddress + " " + certCk.PhoneNumber
                    });
                }
            }
            certCheckFlagReportModel.CertCheckFlagModelAsset = certCheckFlagReportModelAssets.ToArray();
            return certCheckFlagReportModel;
        }

        /// <summary>
        /// Collects the date format, storage token, logo names and paging switches shared by the
        /// report header.
        /// </summary>
        private async Task<(string dateFormat, string sasToken, string headerLogoInternalName, string footerLogoInternalName, bool showPageNumbers, bool showTotalPages)> GetReportStandardData(string tenantId, string reportTemplateId)
        {
            var userPreferencesParameter = await _userPreferencesDomainService.GetPreferences();
            // Falls back to "MM/dd/yyyy" when the user has no general date format set.
            var dateFormat = CertCheckFlagReportUtils.GetDateFormatPreference(userPreferencesParameter.DateFormatPreference);

            // The SAS token is generated for the file repository and is used to build the header
            // image URL.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            var theme = await _themeDomainService.GetCurrent(tenantId);

            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // With no template id, the theme's default template is used; otherwise the match by
            // id. If nothing matches, FirstOrDefault gives null and the report has no logo.
            var reportTemplate = string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate) : theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId));
            // The null-conditional keeps both logo names null when no template was found.
            return (dateFormat, sasToken, reportTemplate?.ReportHeaderLogo.InternalName, reportTemplate?.ReportFooterLogo.InternalName, tenantPreferences.ShowReportPageNumber, tenantPreferences.ShowReportTotalPages);
        }
    }
}
