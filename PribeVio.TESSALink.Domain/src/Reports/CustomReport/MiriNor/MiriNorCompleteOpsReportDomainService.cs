/*
 * Produces a hydrostatic pressure test certificate as a byte array by collecting forms, enriching
 * each with its asset, asset attributes and owning tenant, and handing a populated model to the
 * report engine with the fixed template. Generate decides which forms to use and loads the related
 * records in bulk, then resolves the header and footer logos from the tenant's current theme.
 * ConvertToReportData then builds one entry per usable form. The two methods share the
 * TimeZoneOffset field, which Generate sets before anything reads it. They also share one SAS
 * token, which is generated once and used in every image URL.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.MiriNor;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.MiriNor
{
    /// <summary>
    /// Builds the hydrostatic pressure test certificate. It resolves the forms, loads their assets,
    /// attributes and owners, picks the logos from the tenant's theme, and fills the
    /// MiriNorCompletedOpsReport.docx template.
    /// </summary>
    public sealed class MiriNorCompleteOpsReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IMiriNorCompleteOpsReportDomainService
    {
        #region Public Constructors

        /// <summary>
        /// The attribute, form type and tenant proxies are requested with the current application
        /// mode, while the asset, form, preference and theme proxies are requested with false.
        /// </summary>
        public MiriNorCompleteOpsReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
          : base(applicationContext, report, fileDomainService, currentUser)
        {
            base.TemplateFileName = "MiriNorCompletedOpsReport.docx";
            this._attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            this._assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(false);
            this._formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            this._formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(false);
            this._tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            this._tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>(false);
            this._themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>(false);
            this._userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(false);
            this._currentUser = currentUser;
            this._applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Forms come from the first non-empty source in this order: explicit Forms, form Ids,
        /// AssetIds, and finally a search built from the input parameters.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            var forms = new IForm[] { };
            // Stored on the instance because ConvertToReportData reads it for every date it
            // formats, so it must be set before that call.
            TimeZoneOffset = inputParameter.TimeZoneOffset;

            var reportTitle = "Hydrostatic Pressure Test Certificate";

            var formTypes = new IFormType[] { };
            var assets = new List<IAsset>();
            var attributes = new IAttribute[] { };
            var headerImage = default(string);
            var footerImage = default(string);

            if (inputParameter.Forms != null && inputParameter.Forms.Length > 0)
            {
                // Forms passed in directly are used as given, with no filter on their report
                // title.
                forms = inputParameter.Forms;
            }
            else if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                // Fetch the form
                var temp = await this._formDomainService.GetByIds(tenantId, inputParameter.Ids);

                // The title match ignores case and surrounding spaces, so a form titled "
                // hydrostatic pressure test certificate" is kept and forms from other reports are
                // dropped.
                forms = temp.Where(n => n.ReportTitle.ToLowerInvariant().Trim() == reportTitle.ToLowerInvariant().Trim()).ToArray();
            }
            else if (inputParameter.AssetIds != null && inputParameter.AssetIds.Length > 0)
            {
                var temp = await this._formDomainService.GetByAssetIds(tenantId, inputParameter.AssetIds, true);

                forms = temp.Where(n => n.ReportTitle.ToLowerInvariant().Trim() == reportTitle.ToLowerInvariant().Trim()).ToArray();
            }
            else
            {
                // Requesting one row more than the limit shows whether the search overflowed
                // without fetching everything. With a limit of 5000, a page of 5001 rows means
                // there are too many forms, so the method throws.
                var pageSizeLimit = 5000;
                var searchExpression = SafetyReportUtils.BuildSearchExpression(inputParameter);

                searchExpression.PageNumber = 1;
                searchExpression.PageSize = pageSizeLimit + 1;

                var temp = await this._formDomainService.Search(tenantId, searchExpression, true, inputParameter.SearchAssetCurrentState);

                // Search results are not filtered by report title the way the Ids and AssetIds
                // branches are.
                forms = temp;

                if (forms.Length > pageSizeLimit)
                {
                    throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
                }
            }

            // With no forms, the asset and attribute lookups are skipped, so assets stays empty
            // and attributes stays an empty array.
            if (forms.Length > 0)
            {
                // Lookup form types
                formTypes = await this._formTypeDomainService.GetByIds(tenantId, forms.Select(n => n.FormTypeId).Distinct().ToArray());

                // Lookup assets and attributes
                var assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();
                // Asset ids are fetched in batches of 200. For 450 ids, count takes the values 0,
                // 200 and 400, giving batches of 200, 200 and 50, and the loop stops when count
                // reaches 600.
                var count = 0;
                var pageSize = 200;
                var totalCount = assetIds.Count();

                while (count < totalCount)
                {
                    var temp = await this._assetDomainService.GetByIds(tenantId, assetIds.Skip(count).Take(pageSize).ToArray(), true, false, false);

                    assets.AddRange(temp);

                    count = count + pageSize;
                }

                var attributeIds = new List<string>();

                // Only assets that carry attributes contribute ids, and duplicates are removed
                // before the single attribute lookup.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n =>
                {
                    attributeIds.AddRange(n.Attributes.Select(x => x.Id));
                });

                // Lookup attributes
                attributes = await this._attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            // Owners are looked up from the loaded assets rather than from the forms, so a form
            // only gets an owner if its asset was found.
            var owners = await this._tenantDomainService.GetByIds(assets.Select(n => n.OwnerId).Distinct().ToArray());

            // Reports Logo
            var sasToken = this.UnitOfWork.GetFileRepository<Ignite.Domain.Files.File>().GenerateSasToken();

            var theme = await this._themeDomainService.GetCurrent(tenantId);
            ReportTemplate reportTemplate;

            // An explicit ReportTemplateId selects that template by exact id. Otherwise the
            // theme's template flagged as default is used. If neither is found, both logo URLs
            // stay null.
            if (!String.IsNullOrEmpty(inputParameter.ReportTemplateId))
            {
                reportTemplate = theme.ReportTemplate.Where(x => x.Id.Equals(inputParameter.ReportTemplateId)).FirstOrDefault();
            }
            else
            {
                reportTemplate = theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            }

            if (reportTemplate != null)
            {
                // Header and footer URLs both include the SAS token generated above.
                headerImage = SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken);

                footerImage = SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken);
            }
            var reportData = await this.ConvertToReportData(tenantId, forms, assets.ToArray(), attributes, owners, headerImage, footerImage, sasToken);
            var dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            // The data source is built under the name in dataSourceName, and the output format
            // comes straight from the input parameters.
            return await base.Report.Generate(tenantId, base.TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { dataSource });
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Turns the loaded records into the report model and returns one report entry for each
        /// form whose section, asset and owner can all be resolved.
        /// </summary>
        private async Task<MiriNorCompleteOpsReportModel> ConvertToReportData(string tenantId, IForm[] forms, IAsset[] assets, IAttribute[] attributes, ITenant[] owners, string headerImage, string footerImage, string sasToken)
        {
            var user = await this._userPreferencesDomainService.GetPreferences();
            // Both the date and the date-time formats are derived from the same user
            // DateFormatPreference, with "MM/dd/yyyy" passed as the second argument each time.
            var datePreference = SafetyReportUtils.GetDateFormatPreference(user.DateFormatPreference, "MM/dd/yyyy");
            var dateTimePreference = SafetyReportUtils.GetDateTimeFormatPreference(user.DateFormatPreference, "MM/dd/yyyy");
            var preferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // ReportDate is the current UTC time shifted by TimeZoneOffset and printed with the
            // date-time format. The page-number flags come from the tenant preferences.
            var result = new MiriNorCompleteOpsReportModel()
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                ReportDate = SafetyReportUtils.GetDateWithTimeZoneOffset(DateTime.UtcNow, TimeZoneOffset, dateTimePreference),
                ShowPageNumber = preferences.ShowReportPageNumber,
                ShowTotalPages = preferences.ShowReportTotalPages
            };

            var reportForms = new List<MiriNorCompleteOpsReportForm>();

            // The foreach performs an explicit cast, so every element of forms must be a Form or
            // the loop throws. The same rule applies to the Asset and Tenant casts in the lookups
            // below.
            foreach (Form form in forms)
            {
                // Only the first form section is read, and all form field values below come from
                // it.
                var section = form.FormSections.FirstOrDefault();

                // Assets and owners are matched by linear search over the loaded arrays.
                var asset = form.Asset == null ? null : assets.FirstOrDefault(n => ((Asset)n).Id == form.Asset.Id);
                var owner = asset == null ? null : owners.FirstOrDefault(n => ((Tenant)n).Id == asset.OwnerId);

                // If we don't have the required data then get out of here.
                if (section == null || asset == null || owner == null)
                    continue;

                // Owner takes its name from the asset's Owner, while OwnerAddress uses the tenant
                // found in owners. Address parts are joined with single spaces, so missing parts
                // leave extra spaces rather than being skipped.
                var formResult = new MiriNorCompleteOpsReportForm
                {
                    Owner = asset?.Owner?.Name,
                    OwnerAddress = $"{owner?.CorporateContact?.Address?.Street1} {owner?.CorporateContact?.Address?.Street2} {owner?.CorporateContact?.Address?.City} {owner?.CorporateContact?.Address?.StateProvince} {owner?.CorporateContact?.Address?.Country} {owner?.CorporateContact?.Address?.PostalZip}",
                    ShipTo = SafetyReportUtils.GetValueByFormFieldName(section, "Ship To"),
                    OrderDate = SafetyReportUtils.GetFormatedDateByFormFieldName(section, "Order Date", datePreference, TimeZoneOffset),
                    CustPO = form.CustPO,
                    InvoiceNumber = SafetyReportUtils.GetValueByFormFieldName(section, "Invoice Number"),
                    PartNumber = asset?.PartNumber,
                    Manufacturer = asset?.Manufacturer?.Name,
                    HoseType = asset?.Description,
                    HoseStandard = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Hose Standard"),
                    IDActual = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "I.D Nominal"),
                    ODActual = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "O.D Nominal"),
                    WP = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "W.P (Kpa)"),
                    BP = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "B.P (Kpa)"),
                    Length = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Length"),
                    ManufacturerBatch = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Manufacturer Batch"),
                    Quantity = SafetyReportUtils.GetValueByFormFieldName(section, "Quantity"),
                    AssetNumber = asset?.Number,
                    FittingA = $"{SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Fitting A Size")} {SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Fitting A Thread Type")}",
                    FittingB = $"{SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Fitting B Size")} {SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Fitting B Thread Type")}",
                    Material = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Fitting Mat"),
                    AttachmentMethod = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Attachment Method"),
                    HydrostaticPressureTestStandard = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Hydrostatic Pressure Test Standard"),
                    TestPressure = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Test Pressure (Kpa)"),
                    HeldFor = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Held For"),
                    HydrostaticTest = SafetyReportUtils.GetValueByFormFieldName(section, "Hydrostatic Test"),
                    ElecConductivityStandard = SafetyReportUtils.GetAttributeByName(attributes, asset.Attributes, "Elec Conductivity Standard"),
                    ElectricalConductivityTest = SafetyReportUtils.GetValueByFormFieldName(section, "Electrical Conductivity Test"),
                    Notes = SafetyReportUtils.GetValueByFormFieldName(section, "Notes"),
                    AssembledBy = SafetyReportUtils.GetValueByFormFieldName(section, "Assembled By"),
                    AssembledDate = asset.DateOfManufacture == null ? string.Empty : SafetyReportUtils.GetDateWithTimeZoneOffset(asset.DateOfManufacture.Value, TimeZoneOffset, dateTimePreference),
                    TestedBy = SafetyReportUtils.GetValueByFormFieldName(section, "Tested By"),
                    TestDate = form.CompletedDate == null ? string.Empty : SafetyReportUtils.GetDateWithTimeZoneOffset(form.CompletedDate.Value, TimeZoneOffset, dateTimePreference),
                };

                // Only forms with attachments are checked for a test chart, and the label lookup
                // runs again for each such form.
                if (form.Attachments != null)
                {
                    // This matches a "test chart" label that belongs either to the form's tenant
                    // or to no tenant. If several match, the first one returned is used.
                    var attachmentLabels = await this.UnitOfWork.GetRepository<Model.AttachmentLabels.AttachmentLabel>().Find(n => (n.TenantId == form.TenantId || n.TenantId == null) && n.Name.ToLower().Trim() == "test chart");

                    var attachmentLabel = attachmentLabels.FirstOrDefault();

                    if (attachmentLabel != null)
                    {
                        // A candidate attachment must be non-null, have an EffectiveDate, have a
                        // name ending in ".jpg" in any case, and carry the matched label. Among
                        // the candidates, the one with the latest EffectiveDate wins. For example,
                        // a chart dated in March is chosen over one dated in January.
                        var attachment = form.Attachments.Where(n =>
                        {
                            if (n != null)
                            {
                                if (n.EffectiveDate != null && n.Name != null && n.Name.ToLowerInvariant().EndsWith(".jpg"))
                                {
                                    return n.AttachmentLabelId == attachmentLabel.Id;
                                }
                            }

                            return false;
                        }).OrderByDescending(n => n.EffectiveDate.Value).FirstOrDefault();

                        // If no attachment qualifies, or the chosen one has no InternalName,
                        // TestChart is left unset.
                        if (attachment != null && !String.IsNullOrEmpty(attachment.InternalName))
                        {
                            formResult.TestChart = SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl, form.TenantId, attachment.InternalName, sasToken);
                        }
                    }
                }

                // Skipped forms never reach this line, so the output can hold fewer entries than
                // the input forms.
                reportForms.Add(formResult);
            }

            result.MiriNorCompleteOpsReportForms = reportForms.ToArray();

            return result;
        }

        #endregion Private Methods

        #region Private Fields

        /// <summary>
        /// This name is given to the report data source built in Generate.
        /// </summary>
        private const string dataSourceName = "MiriNorCompletedOpsReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Generate overwrites this value on each call before ConvertToReportData uses it, and it
        /// holds 0 until then.
        /// </summary>
        private int TimeZoneOffset = 0;

        #endregion Private Fields
    }
}
