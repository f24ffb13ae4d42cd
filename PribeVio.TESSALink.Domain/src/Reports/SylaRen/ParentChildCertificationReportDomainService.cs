/*
 * Builds a parent/child certification report from forms titled "Certificate of Examination" and
 * returns the rendered file bytes. Generate searches those forms with the caller's criteria, loads
 * the assets they belong to, the child assets pointing at those assets, the children's certificate
 * forms, the attribute definitions and the form types. ConvertToReportData adds logos, page
 * settings and the report date from GetReportStandardData. It then has SetParentData build one
 * entry for each parent asset with at least one fetched child, and SetParentData calls
 * SetChildrenData for each child. The finished model goes to the reporting engine as a single data
 * source with the template file name.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.UserPreferences;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Domain.Themes;

namespace PribeVio.TESSALink.Domain.Reports.SylaRen
{
    /// <summary>
    /// Report service for parent assets and their children; Report, TemplateFileName and UnitOfWork
    /// used below come from the ReportDomainService base class.
    /// </summary>
    public sealed class ParentChildCertificationReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IParentChildCertificationReportDomainService
    {
        #region Variables

        /// <summary>
        /// Name of the single data source that Generate hands to the reporting engine together with
        /// the model.
        /// </summary>
        private const string dataSourceName = "ParentChildCertificationReport";

        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Instance state overwritten at the start of every Generate call from the input
        /// parameters, so its value belongs to the most recent call on this instance.
        /// </summary>
        private int TimeZoneOffset;

        #endregion

        #region Constructor

        /// <summary>
        /// Resolves every collaborator through the service proxy; only the attribute and form type
        /// services are resolved for the current application mode.
        /// </summary>
        public ParentChildCertificationReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, 
            IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template that Generate passes to Report.Generate; the output format comes from the
            // input parameters instead.
            TemplateFileName = "ParentChildCertificationReport.docx";
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
            _reportOptionsDomainService = domainServiceProxy.GetServiceProxy<IReportOptionsDomainService>();
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
            _currentUser = currentUser;
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collects parents, children, their forms and lookup data, turns them into the report
        /// model and renders it; with no matching parent forms it still renders a report holding
        /// only header and footer data.
        /// </summary>
        public override async Task<Byte[]> Generate(String tenantId, ISafetyReportInputParameters inputParameter)
        {
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            IFormType[] formTypes = [];
            IAttribute[] attributes = [];
            List<IForm> forms = [];
            IAsset[] assetParents = [];
            IAsset[] assetChildren = [];
            // SearchForms asks for one more row than this limit, so a result longer than the limit
            // shows the search was too broad; for example, 5001 returned forms trigger the
            // exception below.
            Int32 pageSizeLimit = 5000;

            IForm[] formParent = await SearchForms(tenantId, pageSizeLimit, null,
                SafetyReportUtils.BuildSearchExpression(inputParameter), inputParameter.SearchAssetCurrentState);

            if(formParent.Length > pageSizeLimit)
            {
                throw new TESSALinkException($"This report contains more than {pageSizeLimit} forms, please refine your search and try again.");
            }

            // When the search finds nothing, all lookup arrays stay empty and ConvertToReportData
            // returns the model before building any asset entries.
            if (formParent.Any())
            {
               formTypes = await _formTypeDomainService.GetByIds(tenantId, formParent.Select(n => n.FormTypeId).Distinct().ToArray());
                // Forms without an asset add no id, and Distinct keeps each parent asset to a
                // single lookup even when it has several certificates.
                String[] assetIds = formParent.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToArray();
                assetParents = await GetAssets(tenantId, assetIds);
                // Child assets are those whose parentId is one of the parent ids found above.
                assetChildren = await SearchAssets(tenantId, assetIds);
                // The children's forms are filtered only by child asset id and the certificate
                // title, not by the caller's criteria, and no size check is made on this second
                // search.
                IForm[] formChildren = await SearchForms(tenantId, pageSizeLimit, assetChildren.Select(c => c.Id).ToArray());
                List<string> attributeIds = new();
                // Attribute ids come from both parents and children; Union removes assets found in
                // both lists, and Distinct on the next line removes repeated ids before the
                // lookup.
                assetChildren.Where(n => n.Attributes != null && n.Attributes.Any()).Union(assetParents.Where(n => n.Attributes != null && n.Attributes.Any())).ToList()
                    .ForEach(n => { attributeIds.AddRange(n.Attributes.Select(x => x.Id)); });
                attributes = await _attributeDomainService.GetByIds([.. attributeIds.Distinct()]);
                forms.AddRange(formParent);
                forms.AddRange(formChildren);
            }

            // Parent and child forms go in as one array; SetParentData and SetChildrenData later
            // pick each asset's forms out of it by asset id.
            ParentChildCertificationReportModel model = await ConvertToReportData(tenantId, [.. forms], formTypes, assetParents, assetChildren, attributes, inputParameter.ReportTemplateId);
            var dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, model);
            var serializedModel = JsonConvert.SerializeObject(model);
            // Only the data source built above reaches the engine, so the report is rendered from
            // the model object.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, [dataSource]);
        }

        /// <summary>
        /// Fills header data first so even an empty report has logos, page settings, date and user,
        /// then adds one parent entry per parent asset that has children.
        /// </summary>
        private async Task<ParentChildCertificationReportModel> ConvertToReportData(string tenantId, IForm[] forms, IFormType[] formTypes, IAsset[] assetParents, IAsset[] assetChildren, IAttribute[] attributes,
            String reportTemplateId)
        {
            (String dateFormat, String dateTimeFormat, String sasToken, String headerLogoImage, String footerLogoImage, Boolean showPageNumber, Boolean showTotalPages) = await GetReportStandardData(tenantId, reportTemplateId);
            List<ParentCertificationReportModelAsset> parents = [];

            // An image URL is built only when the chosen report template supplies a logo name;
            // otherwise the image stays null.
            ParentChildCertificationReportModel model = new()
            {
                HeaderImage = headerLogoImage != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, headerLogoImage, sasToken) : null,
                FooterImage = footerLogoImage != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, footerLogoImage, sasToken) : null,
                ShowPageNumber = showPageNumber,
                ShowTotalPages = showTotalPages,
                ReportDate = DateTime.UtcNow.ToString(dateTimeFormat),
                UserName = _currentUser.Name,
            };
            // Empty form input leaves AssetListParent unset, which is what Generate gets when the
            // first search matched nothing.
            if (forms == null || forms.Length == 0) return model;
            foreach (IAsset assetParent in assetParents)
            {
                // A parent with no child in assetChildren is left out; for example, if only one of
                // three parents has a child pointing at it, the report lists one parent.
                if (assetChildren.Where(c => c.ParentId.Equals(assetParent.Id)).Any())
                {
                    parents.Add(SetParentData(assetParent, assetChildren, [.. forms], attributes, formTypes, sasToken, dateFormat, dateTimeFormat));
                }
            }
            model.AssetListParent = [.. parents];
            return model;
        }

        /// <summary>
        /// Loads assets by id in batches of 200; 450 ids produce three calls covering ids 0–199,
        /// 200–399 and 400–449, and an empty array makes no call and returns an empty result.
        /// </summary>
        private async Task<IAsset[]> GetAssets(String tenantId, String[] assetIds)
        {
            List<IAsset> assets = new();
            Int32 current = 0;
            Int32 pageSize = 200;
            Int32 totalCount = assetIds.Count();

            while (current < totalCount)
            {
                IAsset[] names = await _assetDomainService.GetByIds(tenantId, [.. assetIds.Skip(current).Take(pageSize)], true, false);
                assets.AddRange(names);
                current += pageSize;
            }

            return [.. assets];
        }

        /// <summary>
        /// Gathers per-report settings: date formats from the user's preferences, a file access
        /// token, logos from the current theme's report template, and page-numbering flags from the
        /// tenant preferences.
        /// </summary>
        private async Task<(String dateFormat, String dateTimeFormat, String sasToken, String headerLogoImage, String footerLogoImage, Boolean showPageNumber, Boolean showTotalPages)> GetReportStandardData(String tenantId, String reportTemplateId)
        {
            IUserPreferences userPreferences = await _userPreferencesDomainService.GetPreferences();
            String dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference);
            String dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference);
            // One token is generated per report and reused in every logo, signature and attachment
            // URL built from it.
            String sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            // An explicit template id picks that template, otherwise the theme's default is used;
            // when neither matches, reportTemplate is null and both logo names become null.
            ReportTemplate reportTemplate = !string.IsNullOrEmpty(reportTemplateId) ?
                theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            return (dateFormat, dateTimeFormat, sasToken, reportTemplate?.ReportHeaderLogo.InternalName, reportTemplate?.ReportFooterLogo.InternalName,
                tenantPreferences.ShowReportPageNumber, tenantPreferences.ShowReportTotalPages);
        }

        /// <summary>
        /// Finds every asset whose parentId is in the given ids, starting at the first page of
        /// results.
        /// </summary>
        private async Task<IAsset[]> SearchAssets(String tenantId, String[] assetIds = null)
        {
            SearchCriteria<Asset> searchCriteria = new();
            searchCriteria.AddItem("parentId", SearchCriteriaOperation.In, assetIds);
            searchCriteria.PageNumber = 1;

            return await _assetDomainService.Search(tenantId, searchCriteria, true, false, false, false);
        }

        /// <summary>
        /// Searches certificate forms, optionally limited to the given assets; when criteria are
        /// passed in, that same object gets the extra filters added to it.
        /// </summary>
        private async Task<IForm[]> SearchForms(string tenantId, int pageSizeLimit, String[] assetIds = null, SearchCriteria<Form> searchCriteriaParameter = null,
            Boolean searchAssetCurrentState = false)
        {
            SearchCriteria<Form> searchCriteria = new();
            if (searchCriteriaParameter != null)
            {
                searchCriteria = searchCriteriaParameter;
            }

            if (assetIds != null)
            {
                searchCriteria.AddItem("asset.id", SearchCriteriaOperation.In, assetIds);
            }

            // Every search, including the one for child forms, is limited to certificate forms by
            // this title.
            searchCriteria.AddItem("reportTitle", SearchCriteriaOperation.Equal, "Certificate of Examination");
            searchCriteria.PageNumber = 1;
            // Requesting limit + 1 rows lets Generate tell a result of exactly the limit from one
            // that goes past it.
            searchCriteria.PageSize = pageSizeLimit + 1;

            return await _formDomainService.Search(tenantId, searchCriteria, recursive: true, searchAssetCurrentState: searchAssetCurrentState);
        }

        /// <summary>
        /// Builds a child entry from the asset's own data; the child's Quantity is filled in
        /// afterwards by SetParentData from the child's earliest form.
        /// </summary>
        private ChildCertificationReportModelAsset SetChildrenData(IAsset assetChild, IAttribute[] attributes, string dateFormat, string dateTimeFormat)
        {
            ChildCertificationReportModelAsset model = new()
            {
                Tags = assetChild.Tags != null && assetChild.Tags.Length > 0 ? [.. assetChild.Tags.Select(n => n.Name)] : [],
                Description = assetChild.Description,
                Manufacturer = assetChild.Manufacturer != null ? assetChild.Manufacturer.Name : string.Empty,
                AssetNumber = assetChild.Number,
            };

            List<ParentChildCertificationReportModelAttribute> modelAttributes = [];
            if (assetChild.Attributes != null)
            {
                foreach (var assetChildAttribute in assetChild.Attributes)
                {
                    // Asset attribute values with no loaded definition are skipped, since the
                    // definition gives both the name and the data type.
                    var attribute = attributes.FirstOrDefault(x => x.Id == assetChildAttribute.Id);
                    if (attribute != null)
                    {
                        ParentChildCertificationReportModelAttribute attributeModel = new()
                        {
                            Uom = assetChildAttribute.UnitOfMeasurement?.ToString() ?? string.Empty,
                            Description = attribute.Name,
                            Data = assetChildAttribute.Value?.ToString()
                        };
                        if (assetChildAttribute.Value != null)
                        {
                            // Date and DateTime values are parsed and rewritten in the user's
                            // preferred format; other types keep the value's ToString text, and a
                            // null value leaves Data null.
                            if (attribute.DataType == AttributeDataType.Date || attribute.DataType == AttributeDataType.DateTime)
                            {
                                attributeModel.Data = DateTime.Parse(assetChildAttribute.Value.ToString()).ToString(attribute.DataType == AttributeDataType.Date ? dateFormat : dateTimeFormat);
                            }
                        }

                        modelAttributes.Add(attributeModel);
                    }
                }
            }
            model.Attributes = [.. modelAttributes];

            return model;
        }

        /// <summary>
        /// Builds one parent entry from the parent's forms; every form pass rewrites the same
        /// fields, so the form details, attributes and children come from the last matching form in
        /// array order.
        /// </summary>
        private ParentCertificationReportModelAsset SetParentData(IAsset assetParent, IAsset[] assetChildren, IForm[] forms, IAttribute[] attributes, IFormType[] formTypes,
            String sasToken, String dateFormat, String dateTimeFormat)
        {
            ParentCertificationReportModelAsset model = new();
            // Filters the combined form array down to this parent's forms, in the order they
            // appear in that array.
            var formsOrdered = forms.Where(c => c.Asset != null && c.Asset.Id.Equals(assetParent.Id));
            string quantity = string.Empty;
            foreach (Form form in formsOrdered)
            {
                IFormType formType = formTypes.FirstOrDefault(n => n.Id == form.FormTypeId);
                List<ParentChildCertificationReportModelSection> sections = [];
                if (form.FormSections != null)
                {
                    foreach (FormSection section in form.FormSections)
                    {
                        List<ParentChildCertificationReportModelField> fields = [];
                        if (section.FormFields != null)
                        {
                            foreach (FormField field in section.FormFields)
                            {
                                // A signature image URL is built only when the field has a stored
                                // signature file name; otherwise the field gets an empty string.
                                string Signature = field.Signature != null && field.Signature.InternalName != null ?
                                    SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, field.Signature.InternalName, sasToken) : string.Empty;

                                fields.Add(new ParentChildCertificationReportModelField
                                {
                                    FieldDescription = field.Name,
                                    Notes = field.Notes,
                                    Result = field.Value != null ? field.Value.ToString() : string.Empty,
                                    Signature = Signature,
                                    Attachment = SafetyReportUtils.GetAttachmentFromFormField(field, form.TenantId, _applicationOptions.FileRepositoryBaseUrl, sasToken)
                                });
                            }
                        }

                        ParentChildCertificationReportModelSection s = new()
                        {
                            SectionName = section.Name,
                            Fields = fields.ToArray()
                        };
                        sections.Add(s);
                        // Quantity is read from the first section that yields a non-empty
                        // "Quantity" value and is then kept for later sections and later forms.
                        if (string.IsNullOrEmpty(quantity))
                        {
                            quantity = SafetyReportUtils.GetValueByFormFieldName(section, "Quantity");
                        }
                    }
                }

                // These asset fields do not depend on the form, so rewriting them on each pass
                // gives the same values each time.
                model.AssetNumber = assetParent.Number;
                model.Tags = assetParent.Tags != null && assetParent.Tags.Length > 0 ? [.. assetParent.Tags.Select(n => n.Name)] : [];
                model.Description = assetParent.Description;
                model.Location = assetParent.Location != null ? assetParent.Location.Name : string.Empty;
                model.Manufacturer = assetParent.Manufacturer != null ? assetParent.Manufacturer.Name : string.Empty;
                model.ModelNumber = assetParent.ModelNumber;
                model.Quantity = quantity;
                model.Owner = assetParent.Owner != null ? assetParent.Owner.Name : string.Empty;
                model.PartNumber = assetParent.PartNumber;
                model.SerialNumber = assetParent.SerialNumber;
                // The form name prefers the report title and falls back to the form's own name; a
                // missing completion date becomes an empty string.
                model.FormDetails = new ParentChildCertificationReportModelFormDetails
                {
                    CustPONumber = form.CustPO,
                    DateCompleted = form.CompletedDate != null ? form.CompletedDate.Value.ToString(dateFormat) : String.Empty,
                    Sections = sections.ToArray(),
                    FormName = !string.IsNullOrEmpty(form.ReportTitle) ? form.ReportTitle : form.Name,
                    FormResult = form.Status.ToString(),
                    FormType = formType != null ? formType.Name : string.Empty,
                    OrderNumber = form.Order,
                    PerformedBy = form.PerformedBy
                };
                // Parent attributes use the same lookup and date-format rules as the children's
                // attributes in SetChildrenData.
                List<ParentChildCertificationReportModelAttribute> modelAttributes = [];
                if (assetParent.Attributes != null)
                {
                    foreach (var assetAttribute in assetParent.Attributes)
                    {
                        var attribute = attributes.FirstOrDefault(x => x.Id == assetAttribute.Id);
                        if (attribute != null)
                        {
                            ParentChildCertificationReportModelAttribute attributeModel = new()
                            {
                                Uom = assetAttribute.UnitOfMeasurement?.ToString() ?? string.Empty,
                                Description = attribute.Name,
                                Data = assetAttribute.Value?.ToString()
                            };
                            if (assetAttribute.Value != null)
                            {
                                if (attribute.DataType == AttributeDataType.Date || attribute.DataType == AttributeDataType.DateTime)
                                {
                                    attributeModel.Data = DateTime.Parse(assetAttribute.Value.ToString()).ToString(attribute.DataType == AttributeDataType.Date ? dateFormat : dateTimeFormat);
                                }
                            }
                            modelAttributes.Add(attributeModel);
                        }
                    }
                }
                // The children list is rebuilt on every form pass, from the children whose
                // ParentId equals this parent's id.
                List<ChildCertificationReportModelAsset> childModel = [];
                foreach (var assetChild in assetChildren.Where(c => c.ParentId.Equals(assetParent.Id)))
                {
                    // Child forms are sorted by completion date ascending, so the first one is the
                    // earliest; forms without a completion date sort before dated ones.
                    var formsOrdered2 = forms.Where(c => c.Asset != null && c.Asset.Id.Equals(assetChild.Id)).OrderBy(c => c.CompletedDate);
                    var child = SetChildrenData(assetChild, attributes, dateFormat, dateTimeFormat);
                    var firstChildForm = formsOrdered2.FirstOrDefault();
                    // A child's quantity is read only from the first section of its earliest form;
                    // a child with no forms gets an empty string.
                    child.Quantity = firstChildForm != null ? SafetyReportUtils.GetValueByFormFieldName(firstChildForm.FormSections[0], "Quantity") : string.Empty;
                    childModel.Add(child);
                }

                model.AssetListChildren = childModel.ToArray();
                model.Attributes = [.. modelAttributes];
            }
            return model;
        }

        #endregion
    }
}
