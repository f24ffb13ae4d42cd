/*
 * Builds the DNV certification report as a rendered document. Generate takes its forms from one of
 * four sources and caps them at 5000. It then loads the forms' assets in batches, along with those
 * assets' attributes and owning tenants. ConvertToReportData turns each form and its asset into
 * one report row and adds the header and footer images, date format and page-number flags from
 * GetReportStandardData. The finished model is wrapped in a single data source and handed to the
 * base Report together with the Word template file name.
 */
using System;
using Ignite = PribeVio.Ignite;
using IgniteCore = PribeVio.Ignite.Domain;
using PribeVio.Ignite.Jobs.Reporting;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.Assets;
using System.Linq;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Attributes;
using System.Collections.Generic;
using Newtonsoft.Json;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.CustomReport.SylaRen;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.TenantPreferences;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.SylaRen
{
    public sealed class DNVCertificationReportDomainService : ReportDomainService<PribeVio.TESSALink.Model.Reports.Safety.ISafetyReportInputParameters>, IDNVCertificationReportDomainService
    {
        /// <summary>
        /// Name given to the single ReportDataSource that Generate builds around the report model.
        /// </summary>
        private const string dataSourceName = "DNVCertificationReport";

        private readonly PribeVio.Ignite.ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly Ignite.ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly Themes.IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        /// <summary>
        /// Overwritten from the input parameters at the start of every Generate call, so its value
        /// belongs to the most recent call on this instance.
        /// </summary>
        private int TimeZoneOffset;

        /// <summary>
        /// Each stored domain service is null-checked, and a TESSALinkException carrying the
        /// parameter name is thrown for a missing one. The report, file service and current user
        /// are also passed to the base class.
        /// </summary>
        public DNVCertificationReportDomainService(Ignite.IApplicationContext applicationContext, IReport report, IAttributeDomainService attributeDomainService,
            IAssetDomainService assetDomainService, Ignite.ICurrentUser currentUser, Themes.IThemeDomainService themeDomainService, IFormDomainService formDomainService,
            IgniteCore.Files.IFileDomainService fileDomainService, IUserPreferencesDomainService userPreferencesDomainService, ITenantDomainService tenantDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService, IReportOptionsDomainService reportOptionsDomainService)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Generate passes this template name to Report.Generate together with the data source.
            base.TemplateFileName = "DNVCertificationReport.docx";
            _attributeDomainService = attributeDomainService ?? throw new TESSALinkException(nameof(attributeDomainService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _currentUser = currentUser;
            // ApplicationOptions.Value is read once here; its FileRepositoryBaseUrl is the base of
            // every header, footer and signature image URL in the report.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        /// <summary>
        /// Chooses forms, enforces the size cap, bulk-loads the related assets, attributes and
        /// customers, converts everything into the report model and returns the rendered bytes in
        /// the requested output format.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, PribeVio.TESSALink.Model.Reports.Safety.ISafetyReportInputParameters inputParameter)
        {
            // Forms fetched by Ids or AssetIds are kept only when their ReportTitle equals this
            // after both sides are lowercased and trimmed, so " dnv certification " matches.
            string reportTitle = "DNV Certification";
            this.TimeZoneOffset = inputParameter.TimeZoneOffset;
            IAttribute[] attributes = new IAttribute[] { };
            int pageSizeLimit = 5000;
            IForm[] forms = new IForm[] { };
            // Sources are tried in order: explicit Forms, then form Ids, then AssetIds, then a
            // search. Only the first non-empty one is used, and explicit Forms skip the title
            // filter.
            if (inputParameter.Forms != null && inputParameter.Forms.Length > 0)
            {
                forms = inputParameter.Forms;
            }
            else if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                forms = (await _formDomainService.GetByIds(tenantId, inputParameter.Ids)).Where(n => n.ReportTitle.ToLowerInvariant().Trim() == reportTitle.ToLowerInvariant().Trim()).ToArray();
            }
            else if (inputParameter.AssetIds != null && inputParameter.AssetIds.Length > 0)
            {
                forms = (await _formDomainService.GetByAssetIds(tenantId, inputParameter.AssetIds, resolveDependencies: true)).Where(n => n.ReportTitle.ToLowerInvariant().Trim() == reportTitle.ToLowerInvariant().Trim()).ToArray();
            }
            else
            {
                // The search asks for pageSizeLimit + 1 forms, so a result larger than the limit
                // shows up in the check below.
                forms = await SearchForms(tenantId, pageSizeLimit, null, SafetyReportUtils.BuildSearchExpression(inputParameter), inputParameter.SearchAssetCurrentState);
            }
            // With a limit of 5000, a result of 5001 forms throws and 5000 passes. The check
            // covers every source, including explicitly supplied forms.
            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException($"This report contains more than {pageSizeLimit} forms, please refine your search and try again.");
            }
            IAsset[] assets = new IAsset[] { };
            ITenant[] customers = new ITenant[] { };
            // With no forms, assets, attributes and customers stay empty and ConvertToReportData
            // returns a model carrying only header-level data.
            if (forms.Length > 0)
            {
                // Forms without an asset add no id; Distinct makes several forms on one asset cost
                // a single lookup.
                var assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToArray();

                assets = await GetAssets(tenantId, assetIds);
                var attributeIds = new List<string>();
                // Attribute ids are gathered from every loaded asset that has attributes.
                // Duplicates across assets are removed before the single attribute lookup.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList()
                    .ForEach(n =>
                    {
                        attributeIds.AddRange(n.Attributes.Select(x => x.Id));
                    });
                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
                // Only assets with an OwnerId contribute. The owners found are the tenants used
                // for the customer name and address.
                var ownerIds = assets.Where(x => x.OwnerId != null).Select(x => x.OwnerId).Distinct().ToArray();
                customers = await _tenantDomainService.GetByIds(ownerIds);
            }
            var reportData = await ConvertToReportData(tenantId, forms.ToArray(), assets, attributes, customers, inputParameter.ReportTemplateId);
            ReportDataSource dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            var json = JsonConvert.SerializeObject(reportData);

            // The base Report renders the template with this one data source and returns the
            // document bytes.
            return await base.Report.Generate(tenantId, base.TemplateFileName, inputParameter.OutputFormat, new[] { dataSource });
        }

        /// <summary>
        /// Produces the report model: shared header fields first, then one row per form whose asset
        /// was loaded, in the order the forms arrive.
        /// </summary>
        private async Task<DNVCertificationReportModel> ConvertToReportData(string tenantId, IForm[] forms, IAsset[] assets, IAttribute[] attributes, ITenant[] customers, string reportTemplateId)
        {
            // The tuple's first item is not read here. The second item, the date-time format
            // preference, is the format used below for ReportDate and CompletedDate.
            var reportStandardData = await GetReportStandardData(tenantId, reportTemplateId);
            var dateFormat = reportStandardData.Item2;
            var fileSasToken = reportStandardData.Item3;
            var reportHeaderPath = reportStandardData.Item4;
            var reportFooterPath = reportStandardData.Item5;

            var formList = new List<DNVCertificationReportModelForm>();
            // Header and footer images are null when the chosen template has no logo. ReportDate
            // is the current UTC time in the chosen format.
            DNVCertificationReportModel data = new DNVCertificationReportModel()
            {
                HeaderImage = reportHeaderPath != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportHeaderPath, fileSasToken) : null,
                FooterImage = reportFooterPath != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportFooterPath, fileSasToken) : null,
                ShowPageNumber = reportStandardData.Item6,
                ShowTotalPages = reportStandardData.Item7,
                ReportDate = DateTime.UtcNow.ToString(dateFormat),
                UserName = _currentUser.Name
            };
            // An empty form set returns the model without assigning FormList.
            if (forms == null || forms.Length == 0)
            {
                return data;
            }
            foreach (var form in forms)
            {
                // A form with no asset (Asset null), or whose asset was not returned by GetAssets,
                // has no asset data to show and is skipped, matching the id collection above.
                var asset = form.Asset == null ? null : assets.SingleOrDefault(x => x.Id == form.Asset.Id);
                if (asset == null)
                {
                    continue;
                }
                // An asset with a null OwnerId, or an owner not returned by the tenant lookup,
                // leaves the customer fields blank.
                var customer = customers.SingleOrDefault(x => x.Id == asset.OwnerId);

                // Row values come from three places. Asset properties are read directly, form
                // fields are taken by exact field name, and asset attributes are resolved by
                // attribute name against the loaded attribute definitions. Signature fields become
                // image URLs built with the shared base URL and SAS token.
                formList.Add(new DNVCertificationReportModelForm()
                {
                    ActiveColourCode = SafetyReportUtils.GetFirstFormFieldValueByNameExactMatch(form, "Active Colour Code"),
                    AngleOfLegs = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Angle of Legs (degrees)"),
                    AssetDescription = asset.Description,
                    AssetModelNumber = asset.ModelNumber,
                    AssetNumber = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Test Carried Out on Production"),
                    AssetSerialNumber = asset.SerialNumber,
                    BirthCertNumber = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "BIRTH CERT NUMBER"),
                    BusrtTestNumber = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Burst Test Number"),
                    BowAndPin = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "BOW AND PIN"),
                    CompletedDate = form.CompletedDate?.ToString(dateFormat),
                    CountersignedManagerSupervisor = SafetyReportUtils.GetFirstFormFieldSignatureByNameExactMatch(form, "Countersigned Manager/Supervisor", tenantId, _applicationOptions.FileRepositoryBaseUrl, fileSasToken),
                    CustomerAddress = customer?.CompleteAddress,
                    CustomerName = customer?.CorporateContact.Name,
                    DateDueForExamination = SafetyReportUtils.GetFirstFormFieldValueByNameExactMatch(form, "Date Due For Examination"),
                    DiameterOfSlingLegs = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Diameter of Sling Legs"),
                    GradeOfWireRope = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Grade of Wire Rope"),
                    LengthOfLegs = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Length of Legs"),
                    Manufacturer = asset.Manufacturer?.Name,
                    ManufacturerAddress = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Manufacturer Address"),
                    MasterLinkBatchNumber = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "MASTER LINK BATCH NUMBER"),
                    MasterLinkCertificateNo = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Master Link Certificate No."),
                    MasterLinkSupplierManufacturer = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Master Link Supplier/Manufacturer"),
                    ReelNumber = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Reel Number"),
                    ReferenceStandard = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Reference Standard"),
                    SafetyShackleCertificateNo = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Safety Shackle Certificate No."),
                    ShackleSerialNumber = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Shackle Serial Number"),
                    ShackleSupplierManufacturer = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Shackle Supplier/Manufacturer"),
                    ShackleWLL = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "SHACKLE WLL", true),
                    SignatureOfAuthorizedInspector = SafetyReportUtils.GetFirstFormFieldSignatureByNameExactMatch(form, "Signature of Authorized Inspector", tenantId, _applicationOptions.FileRepositoryBaseUrl, fileSasToken),
                    SlingWLL = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "SLING WLL", true),
                    SublinkBatchNumber = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "SUBLINK BATCH NUMBER"),
                    SublinkCertificateNo = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Sublink Certificate No."),
                    SublinkSupplierManufacturer = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Sublink Supplier/Manufacturer"),
                    TestId = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "TEST ID"),
                    ThisSlingAlsoConformsToTheFollowingStandards = SafetyReportUtils.GetFirstFormFieldValueByNameExactMatch(form, "This sling also conforms to the following standard(s)")
                });
            }
            // Skipped forms leave no gap, so the array can be shorter than the input forms.
            data.FormList = formList.ToArray();
            return data;
        }

        /// <summary>
        /// Loads assets by id in sequential batches of 200. For 450 ids, current goes 0, 200, 400,
        /// so it makes calls of 200, 200 and 50 and stops once current reaches 600. An empty id
        /// array makes no calls and returns an empty array.
        /// </summary>
        private async Task<IAsset[]> GetAssets(string tenantId, string[] assetIds)
        {
            List<IAsset> assets = new List<IAsset>();
            int current = 0;
            int pageSize = 200;
            int totalCount = assetIds.Count();
            while (current < totalCount)
            {
                var assetFromSub = await _assetDomainService.GetByIds(tenantId, assetIds.Skip(current).Take(pageSize).ToArray(), resolveDependecies: true);
                assets.AddRange(assetFromSub);
                current += pageSize;
            }
            return assets.ToArray();
        }

        /// <summary>
        /// Gathers per-report settings into a tuple: date format, date-time format, SAS token,
        /// header logo name, footer logo name, show-page-number flag and show-total-pages flag.
        /// ConvertToReportData reads these by position.
        /// </summary>
        private async Task<(string, string, string, string, string, bool, bool)> GetReportStandardData(string tenantId, string reportTemplateId)
        {
            IUserPreferences userPreferences = await _userPreferencesDomainService.GetPreferences();
            // Both format lookups receive the user's DateFormatPreference with "MM/dd/yyyy" as the
            // fallback argument.
            string dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
            string dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            // One SAS token is generated per report and reused for the header, footer and every
            // signature URL.
            string sasToken = base.UnitOfWork.GetFileRepository<PribeVio.Ignite.Domain.Files.File>().GenerateSasToken();
            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            ITenantPreferences tenantPreference = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            // An explicit template id picks that template, otherwise the tenant's default template
            // is used. If neither is found, reportTheme is null and the report has no logos.
            var reportTheme = !string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            // A null reportTheme yields null logo names, which ConvertToReportData turns into null
            // images. The page-number flags always come from the tenant preferences.
            return (dateFormat, dateTimeFormat, sasToken, reportTheme?.ReportHeaderLogo.InternalName, reportTheme?.ReportFooterLogo.InternalName, tenantPreference.ShowReportPageNumber, tenantPreference.ShowReportTotalPages);
        }

        /// <summary>
        /// Runs one search page for forms. A supplied criteria object is used as-is and modified in
        /// place rather than copied, so the caller's instance receives the paging values set below.
        /// </summary>
        private async Task<IForm[]> SearchForms(string tenantId, int pageSizeLimit, string[] assetIds = null, SearchCriteria<Form> searchCriteriaParameter = null, bool searchAssetCurrentState = false)
        {
            SearchCriteria<Form> searchCriteria = new SearchCriteria<Form>();
            if (searchCriteriaParameter != null)
            {
                searchCriteria = searchCriteriaParameter;
            }
            if (assetIds != null)
            {
                searchCriteria.AddItem(@"asset.id", SearchCriteriaOperation.In, assetIds);
            }
            // Requesting only page 1 with pageSizeLimit + 1 rows returns at most one form beyond
            // the limit. For a limit of 5000 it asks for 5001, which is enough for Generate to
            // detect overflow without loading everything.
            searchCriteria.PageNumber = 1;
            searchCriteria.PageSize = pageSizeLimit + 1;
            return await _formDomainService.Search(tenantId, searchCriteria, recursive: true, searchAssetCurrentState);
        }
    }
}
