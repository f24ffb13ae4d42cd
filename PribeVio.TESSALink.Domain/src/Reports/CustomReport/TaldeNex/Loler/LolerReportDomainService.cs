/*
 * Builds an inspection report document for a tenant from completed forms and the assets they
 * cover. Generate picks forms either by explicit ids or by a search capped at 5000 results. It
 * then loads the forms' form types, their assets in batches of 200 and the attribute definitions
 * those assets reference, and resolves header and footer logo URLs from the theme's report
 * template. ConvertToReportData groups the forms by order number and customer PO and turns each
 * form that has a loaded asset into an asset entry with sections, fields and formatted attributes.
 * It splits the entries into a completed list and a discrepancy list, each sorted by location then
 * asset number. The model is bound to one named data source and rendered from the Word template
 * set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.LolerReport;
using PribeVio.TESSALink.Model.Themes;


namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.Loler
{
    public class LolerReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ILolerReportDomainService
    {
        /// <summary>
        /// Name of the single data source handed to the report engine; the template's bindings
        /// resolve against this name.
        /// </summary>
        const string dataSourceName = "LolerReport";

        readonly ApplicationOptions _applicationOptions;
        readonly IAssetDomainService _assetDomainService;
        readonly IAttributeDomainService _attributeDomainService;
        readonly ICurrentUser _currentUser;
        readonly IFileDomainService _fileDomainService;
        readonly IFormDomainService _formDomainService;
        readonly IFormTypeDomainService _formTypeDomainService;
        readonly ITenantDomainService _tenantDomainService;
        readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        readonly IThemeDomainService _themeDomainService;
        readonly IUserPreferencesDomainService _userPreferencesDomainService;

        /// <summary>
        /// Overwritten from the input parameters on every Generate call, so it is instance state
        /// shared by any calls made on the same instance.
        /// </summary>
        int TimeZoneOffset;

        public LolerReportDomainService(
            IApplicationContext applicationContext,
            IReport report,
            IAttributeDomainService attributeDomainService,
            IAssetDomainService assetDomainService,
            ICurrentUser currentUser,
            IThemeDomainService themeDomainService,
            IFormDomainService formDomainService,
            IFileDomainService fileDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService,
            IUserPreferencesDomainService userPreferencesDomainService,
            ITenantDomainService tenantDomainService,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode) : base(applicationContext, report, fileDomainService, currentUser)

        {
            // Template file passed to Report.Generate at the end of Generate.
            TemplateFileName = "LolerReport.docx";
            // Every service field is taken from the proxy rather than from the constructor
            // parameter of the same type; the attribute, file, form type and tenant proxies also
            // receive the current application mode.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
            _currentUser = currentUser;
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        /// <summary>
        /// Gathers forms, form types, assets, attributes and logo URLs, converts them into the
        /// report model and renders it; returns the rendered document bytes in the requested output
        /// format.
        /// </summary>
        public async override Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            IForm[] forms = new IForm[] { };

            TimeZoneOffset = inputParameter.TimeZoneOffset;

            IFormType[] formTypes = new IFormType[] { };
            List<IAsset> assets = new List<IAsset>();
            IAttribute[] attributes = new IAttribute[] { };
            string headerImage = null;
            string footerImage = null;
            // Explicit ids take priority: when at least one id is given, the search criteria in
            // the input are ignored.
            if (inputParameter.Ids?.Length > 0)
            {
                forms = await _formDomainService.GetByIds(tenantId, inputParameter.Ids);
                forms = forms.ToArray();
            }
            else
            {
                int pageSizeLimit = 5000;

                SearchCriteria<Form> searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
                searchCriteria.PageNumber = 1;
                // Asking for one row more than the limit shows whether the limit was exceeded
                // without counting all matches; 5001 returned forms means more than 5000 exist,
                // and the report is refused.
                searchCriteria.PageSize = pageSizeLimit + 1;
                forms = await _formDomainService.Search(tenantId, searchCriteria, true, inputParameter.SearchAssetCurrentState);
                if (forms.Length > pageSizeLimit)
                {
                    throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
                }
            }

            // With no forms, form types, assets and attributes stay empty and the report is still
            // rendered with empty lists.
            if (forms.Length > 0)
            {
                formTypes = await _formTypeDomainService.GetByIds(tenantId, forms.Select(n => n.FormTypeId).Distinct().ToArray());

                // Forms without an asset add no id, and duplicates are removed so each asset is
                // fetched once.
                List<string> assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();
                int startIndex = 0;
                int defaultpageSize = 200;
                int count = assetIds.Count();
                // Fetches assets in pages of 200 ids; for 450 ids the loop requests ranges
                // starting at 0, 200 and 400, the last holding 50 ids.
                while (startIndex < count)
                {
                    IAsset[] assetsres = await _assetDomainService.GetByIds(tenantId, assetIds.Skip(startIndex).Take(defaultpageSize).ToArray(), true, false);
                    assets.AddRange(assetsres);
                    startIndex += defaultpageSize;
                }
                List<string> attributeIds = new List<string>();
                // Collects the attribute ids from every loaded asset so all definitions can be
                // fetched in one call; duplicates are removed before the call.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n =>
                {
                    attributeIds.AddRange(n.Attributes.Select(x => x.Id));
                });
                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            // One token is created per report and reused for every image and attachment URL built
            // below.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            // A template chosen by id wins; otherwise the theme's default template is used. When
            // neither is found, the header and footer images stay null.
            ReportTemplate reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ?
                theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId)) :
                theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            if (reportTemplate != null)
            {
                headerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken);
                footerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken);
            }


            // Assets are passed as an array so lookups inside the conversion run against a fixed
            // set.
            LolerReportModel report = await ConvertToReportData(tenantId, _currentUser.Name, forms, formTypes, assets.ToArray(),
                attributes, inputParameter.Attributes, headerImage, footerImage, sasToken);

            ReportDataSource dataSource = ReportDataSource.CreateNew(
                dataSourceName, inputParameter, report);

            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { dataSource });
        }

        /// <summary>
        /// Produces the report model: header data, then two asset lists built from the forms
        /// grouped by order and customer PO. Only forms whose asset was loaded produce an entry.
        /// </summary>
        private async Task<LolerReportModel> ConvertToReportData(string tenantId, string userName,
            IForm[] forms, IFormType[] formTypes, IAsset[] assets, IAttribute[] attributes, IdNameValueObject[] attributesParams,
            string headerImage, string footerImage, string sasToken)
        {
            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            // Both formats come from the same user preference with the same fallback; date-only
            // and date-time attribute values below choose between them.
            string dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
            string dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            var tenant = await _tenantDomainService.GetById(tenantId);
            var preferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            LolerReportModel responseLolerReportModel = new LolerReportModel()
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = DateTime.UtcNow.ToString(dateTimeFormat),
                TenantName = tenant.CorporateContact.Name,
                CoverImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, "COVERIMAGE.JPG", sasToken),
                StartDate = forms.Where(n => n.CompletedDate.HasValue).Min(n => n.CompletedDate)?.ToString(dateFormat) ?? string.Empty,
                EndDate = forms.Where(n => n.CompletedDate.HasValue)
                                .Max(n => n.CompletedDate)?.ToString(dateFormat) ?? string.Empty,
                ShowPageNumber = preferences.ShowReportPageNumber,
                ShowTotalPages = preferences.ShowReportTotalPages,
            };

            // Builds the distinct order and customer PO pairs, treating null as empty; anonymous
            // types compare by value, so two forms with a null and an empty order but the same PO
            // fall into one pair. Pairs are sorted by order, then PO, with empty values first.
            var orderCustList = forms.Select(n => new
            {
                Order = n.Order ?? string.Empty,
                CustPO = n.CustPO ?? string.Empty
            }).Distinct().OrderBy(n => n.Order).ThenBy(n => n.CustPO).ToList();

            List<SafetyReportModelAsset> formDetailsPass = new List<SafetyReportModelAsset>();
            List<SafetyReportModelAsset> formDetailsFail = new List<SafetyReportModelAsset>();

            foreach (var orderCust in orderCustList)
            {
                // Uses the same null-to-empty rule as the pair list, so every form lands in
                // exactly one group.
                var formsForOrderCust = forms.Where(n => (n.Order ?? string.Empty) == orderCust.Order && (n.CustPO ?? string.Empty) == orderCust.CustPO).ToList();

                if (formsForOrderCust.Any())
                {
                    // A group is processed only if at least one of its forms has Completed status;
                    // its other forms are then still included and go to the discrepancy list.
                    if (formsForOrderCust.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).Any())
                    {
                        // The loop variable is typed as the concrete Form class, so each IForm in
                        // the group is cast and must be a Form.
                        foreach (Form form in formsForOrderCust)
                        {
                            // Forms without an asset, or whose asset was not returned by the
                            // batched lookup, produce no entry.
                            var asset = assets.FirstOrDefault(n => form.Asset != null && ((Asset)n).Id == form.Asset.Id);
                            if (asset != null)
                            {
                                var formType = formTypes.FirstOrDefault(n => ((FormType)n).Id == form.FormTypeId);
                                List<SafetyReportModelSection> sectionList = new List<SafetyReportModelSection>();
                                if (form.FormSections != null)
                                {
                                    foreach (var section in form.FormSections)
                                    {
                                        List<SafetyReportModelField> fieldList = new List<SafetyReportModelField>();
                                        if (section.FormFields != null)
                                        {
                                            foreach (var item in section.FormFields)
                                            {
                                                // Each form field becomes a report field; a null
                                                // value becomes an empty result string, and any
                                                // attachment URL is built with the shared token.
                                                fieldList.Add(new SafetyReportModelField()
                                                {
                                                    FieldDescription = item.Name,
                                                    Notes = item.Notes,
                                                    Result = item.Value?.ToString() ?? string.Empty,
                                                    DefaultValues = item.DefaultValues,
                                                    IsPassFail = item.IsPassFail,
                                                    Attachment = SafetyReportUtils.GetAttachmentFromFormField(item, form.TenantId, _applicationOptions.FileRepositoryBaseUrl, sasToken)
                                                });
                                            }
                                        }
                                        SafetyReportModelSection sectionReport = new SafetyReportModelSection()
                                        {
                                            SectionName = section.Name,
                                            Fields = fieldList.ToArray()
                                        };
                                        sectionList.Add(sectionReport);
                                    }
                                }

                                // Reads the display text for the status from the EnumMember
                                // attribute on the matching enum field; each status member needs
                                // that attribute as its first custom attribute, otherwise the
                                // lookup or cast throws.
                                string formStatusString = ((EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;
                                var assetResponse = new SafetyReportModelAsset()
                                {
                                    AssetNumber = asset.Number,
                                    Tags = asset.Tags != null && asset.Tags.Any() ? asset.Tags.Select(n => n.Name).ToArray() : new string[0],
                                    ChipIds = asset.ChipId != null && asset.ChipId.Any() ? string.Join(", ", asset.ChipId) : string.Empty,
                                    Description = asset.Description,
                                    Location = asset.Location != null ? asset.Location.Name : string.Empty,
                                    Manufacturer = asset.Manufacturer != null ? asset.Manufacturer.Name : string.Empty,
                                    ModelNumber = asset.ModelNumber,
                                    Owner = asset.Owner != null ? asset.Owner.Name : string.Empty,
                                    PartNumber = asset.PartNumber,
                                    SerialNumber = asset.SerialNumber,
                                    AssetImage = asset.Image != null && asset.Image.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, asset.Image.InternalName, sasToken) : string.Empty,
                                    FormDetails = new SafetyReportModelFormDetails()
                                    {
                                        CustPONumber = form.CustPO,
                                        DateCompleted = form.CompletedDate?.ToString(dateFormat) ?? string.Empty,
                                        Sections = sectionList.ToArray(),
                                        FormName = !string.IsNullOrEmpty(form.ReportTitle) ? form.ReportTitle : form.Name,
                                        FormResult = formStatusString,
                                        FormType = formType != null ? formType.Name : string.Empty,
                                        OrderNumber = form.Order,
                                        PerformedBy = form.PerformedBy,
                                    },
                                };

                                var attributesList = new List<SafetyReportModelAtribute>();
                                if (asset.Attributes != null)
                                {
                                    foreach (AssetAttribute assetAttribute in asset.Attributes)
                                    {
                                        // Asset attributes whose definition was not fetched are
                                        // dropped from the entry.
                                        IAttribute attribute = attributes.FirstOrDefault(x => ((PribeVio.TESSALink.Model.Attributes.Attribute)x).Id == assetAttribute.Id);
                                        if (attribute != null)
                                        {
                                            SafetyReportModelAtribute responseAttribute = new SafetyReportModelAtribute()
                                            {
                                                Uom = assetAttribute.UnitOfMeasurement?.ToString() ?? string.Empty,
                                                Description = attribute.Name,
                                                Data = assetAttribute.Value?.ToString()
                                            };

                                            // Only non-null values of date or date-time attributes
                                            // are reformatted; every other value keeps its
                                            // ToString text as stored.
                                            if (assetAttribute.Value != null)
                                            {
                                                if (attribute.DataType == AttributeDataType.Date || attribute.DataType == AttributeDataType.DateTime)
                                                {
                                                    // Parses with the current culture and reformats with
                                                    // the user's pattern; a stored value that cannot be
                                                    // parsed as a date throws and stops the report.
                                                    responseAttribute.Data = DateTime.Parse(assetAttribute.Value.ToString()).ToString(attribute.DataType == AttributeDataType.Date ? dateFormat : dateTimeFormat);
                                                }
                                            }

                                            attributesList.Add(responseAttribute);
                                        }
                                    }
                                }

                                assetResponse.Attributes = attributesList.ToArray();

                                // Completed forms go to the main asset list; every other status
                                // goes to the discrepancy list.
                                if (form.Status == FormStatus.Completed)
                                {
                                    formDetailsPass.Add(assetResponse);
                                }
                                else
                                {
                                    formDetailsFail.Add(assetResponse);
                                }
                            }
                        }
                    }
                }
            }
            // Both lists are sorted by location name, then asset number; assets without a location
            // sort under the empty string.
            responseLolerReportModel.AssetList = formDetailsPass.OrderBy(c => c.Location).ThenBy(c => c.AssetNumber).ToArray();
            responseLolerReportModel.AssetListDiscrepancy = formDetailsFail.OrderBy(c => c.Location).ThenBy(c => c.AssetNumber).ToArray();
            return responseLolerReportModel;
        }
    }
}
