/*
 * Builds a multi-column certificate report from forms and the assets they were filled in for.
 * Generate picks the forms, either by explicit ids with in-progress forms dropped, or by a search
 * built from the input parameters. It then loads their form types, their assets in batches of 200
 * and those assets' attribute definitions, and reads header and footer logos from the tenant's
 * current theme template. ConvertToReportData flattens all of this into a SafetyReportModel, and
 * Generate renders that model through the inherited Report with the Word template set in the
 * constructor.
 */
using PribeVio.TESSALink.Model.Reports.Safety;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Domain.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.MultiColumnCert
{
    public sealed class MultiColumnCertReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IMultiColumnCertReportDomainService
    {
        /// <summary>
        /// Name under which the flattened model is registered in the data source handed to
        /// Report.Generate.
        /// </summary>
        private const string dataSourceName = "MultiColumnCertReport";
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;

        public MultiColumnCertReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, 
            IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template file that Generate passes to Report.Generate, together with the requested
            // output format.
            this.TemplateFileName = "MultiColumnCertReport.docx";

            // The asset, form, tenant-preference and theme proxies are requested with
            // useConnectedServices false, while the attribute, file and form-type proxies follow
            // the current application mode.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(useConnectedServices: false);
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode: applicationMode.Mode);
            // The injected fileDomainService goes only to the base constructor, and this field is
            // overwritten with a mode-specific proxy. Logos and signatures in this class are
            // fetched through that proxy.
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode: applicationMode.Mode);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode: applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(useConnectedServices: false);
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>(useConnectedServices: false);
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>(useConnectedServices: false);
            
            _currentUser = currentUser;
        }

        /// <summary>
        /// Loads everything the report needs, converts it to the report model and returns the
        /// rendered bytes. If no forms match, it still renders a report, with an empty asset list
        /// but with logos and the user name.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Start from empty collections so that skipping the lookups below still leaves
            // ConvertToReportData with valid, empty inputs.
            var forms = new IForm[0];
            var formTypes = new IFormType[0];
            var assets = new List<IAsset>();
            var attributes = new IAttribute[0];

            string headerImage = null;
            string footerImage = null;

            // An explicit id list takes precedence over search criteria, and only that path drops
            // forms whose status is InProgress.
            if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                forms = await _formDomainService.GetByIds(tenantId, inputParameter.Ids);
                forms = forms.Where(n => n.Status != FormStatus.InProgress).ToArray();
            }
            else
            {
                var searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
                // The search is recursive and passes on the caller's choice of searching the
                // asset's current state.
                forms = await _formDomainService.Search(tenantId, searchCriteria, recursive: true, searchAssetCurrentState: inputParameter.SearchAssetCurrentState);
            }

            // Form types, assets and attributes depend on the forms found, so they are loaded only
            // when at least one form exists.
            if (forms.Length > 0)
            {
                formTypes = await _formTypeDomainService.GetByIds(tenantId, forms.Select(n => n.FormTypeId).Distinct().ToArray());

                // Forms with no asset add no id, and Distinct makes an asset shared by several
                // forms load only once.
                var assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();
                // Ids are fetched in pages of 200. For example, 450 ids give calls at skip 0, 200
                // and 400, returning 200, 200 and 50 assets. With no ids the loop body never runs.
                int currentSkip = 0, take = 200, totalCount = assetIds.Count();
                while (currentSkip < totalCount)
                {
                    // Asset dependencies are resolved, but attribute and form dependencies are
                    // not. Attribute definitions are fetched separately below instead.
                    var tempAssets = await _assetDomainService.GetByIds(tenantId, assetIds.Skip(currentSkip).Take(take).ToArray(), resolveDependecies: true, resolveAttributesDependecies: false, resolveFormDependencies: false);
                    assets.AddRange(tempAssets);
                    currentSkip += take;
                }

                var attributeIds = new List<string>();
                // Collect attribute ids from every loaded asset that has attributes. Duplicates
                // across assets are removed at the lookup.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n => {
                    attributeIds.AddRange(n.Attributes.Select(x => x.Id));
                });

                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            var theme = await _themeDomainService.GetCurrent(tenantId);
            // A requested template id must match exactly; otherwise the theme's default template
            // is used. When neither is found, reportTemplate is null and both logos stay null.
            var reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            if (reportTemplate != null)
            {
                // Each logo is fetched as base64 only when its file has an internal name, so a
                // missing header or footer logo stays null independently of the other.
                if (reportTemplate.ReportHeaderLogo?.InternalName != null)
                    headerImage = await _fileDomainService.GetFileBase64(tenantId, reportTemplate.ReportHeaderLogo.InternalName);
                if (reportTemplate.ReportFooterLogo?.InternalName != null)
                    footerImage = await _fileDomainService.GetFileBase64(tenantId, reportTemplate.ReportFooterLogo.InternalName);
            }

            // The report is attributed to the current user's Name.
            var reportData = await ConvertToReportData(tenantId, _currentUser.Name, forms, formTypes, assets.ToArray(), attributes, headerImage, footerImage);
            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            return await this.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }

        /// <summary>
        /// Produces one SafetyReportModelAsset per form whose asset was loaded, each carrying the
        /// form's details, sections, fields and the asset's attributes.
        /// </summary>
        private async Task<SafetyReportModel> ConvertToReportData(string tenantId, string userName, IForm[] forms, IFormType[] formTypes, IAsset[] assets, IAttribute[] attributes,
            string headerImage, string footerImage)
        {
            // Dates use a fixed month/day/year pattern rather than the tenant's or thread's
            // culture. The time pattern uses a 24-hour clock.
            var dateFormat = "MM/dd/yyyy";
            var dateTimeFormat = "MM/dd/yyyy HH:mm:ss";

            // Tenant preferences decide whether page numbers and total page counts appear.
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // ReportDate is the UTC time in dateTimeFormat, so 2:05 PM UTC shows its time part as
            // 14:05:00.
            var reportData = new SafetyReportModel
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = DateTime.UtcNow.ToString(dateTimeFormat),
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            var assetList = new List<SafetyReportModelAsset>();

            // Entries follow form order, not asset order. Two forms on one asset give two entries
            // with repeated asset data.
            for (int i = 0; i < forms.Length; i++)
            {
                var form = forms[i];

                // Linear lookup in the loaded assets. A form with no asset, or whose asset was not
                // returned, is skipped entirely.
                var asset = assets.FirstOrDefault(n => form.Asset != null && n.Id == form.Asset.Id);

                if (asset != null)
                {
                    // A missing form type is allowed and yields an empty FormType string below.
                    var formType = formTypes.FirstOrDefault(n => n.Id == form.FormTypeId);

                    var sections = new List<SafetyReportModelSection>();

                    if (form.FormSections != null)
                    {
                        foreach (var section in form.FormSections)
                        {

                            var fields = new List<SafetyReportModelField>();

                            if (section.FormFields != null)
                            {
                                foreach (var field in section.FormFields)
                                {
                                    string signature;

                                    // Signatures are fetched one field at a time as base64. A
                                    // field without a signature file gets an empty string rather
                                    // than null.
                                    if (field.Signature != null && field.Signature.InternalName != null)
                                    {
                                        signature = await _fileDomainService.GetFileBase64(tenantId, field.Signature.InternalName);
                                    }
                                    else
                                    {
                                        signature = string.Empty;
                                    }

                                    // A null field value becomes an empty Result; any other value
                                    // uses its ToString.
                                    fields.Add(new SafetyReportModelField
                                    {
                                        FieldDescription = field.Name,
                                        Notes = field.Notes,
                                        Result = field.Value != null ? field.Value.ToString() : string.Empty,
                                        Signature = signature
                                    });
                                }
                            }

                            var reportSection = new SafetyReportModelSection
                            {
                                SectionName = section.Name,
                                Fields = fields.ToArray()
                            };

                            sections.Add(reportSection);
                        }
                    }

                    // Missing location, manufacturer or owner become empty strings, and missing
                    // tags become an empty array. Number, model, part and serial numbers are
                    // copied as they are.
                    var reportAsset = new SafetyReportModelAsset
                    {
                        AssetNumber = asset.Number,
                        Tags = asset.Tags != null && asset.Tags.Length > 0 ? asset.Tags.Select(n => n.Name).ToArray() : new string[] { },
                        Description = asset.Description,
                        Location = asset.Location != null ? asset.Location.Name : string.Empty,
                        Manufacturer = asset.Manufacturer != null ? asset.Manufacturer.Name : string.Empty,
                        ModelNumber = asset.ModelNumber,
                        Owner = asset.Owner != null ? asset.Owner.Name : string.Empty,
                        PartNumber = asset.PartNumber,
                        SerialNumber = asset.SerialNumber,

                        FormDetails = new SafetyReportModelFormDetails
                        {
                            CustPONumber = form.CustPO,
                            DateCompleted = !form.CompletedDate.HasValue ? string.Empty : form.CompletedDate.Value.ToString(dateFormat),
                            FormName = !string.IsNullOrEmpty(form.ReportTitle) ? form.ReportTitle : form.Name,
                            FormResult = form.Status.ToString(),
                            FormType = formType != null ? formType.Name : string.Empty,
                            OrderNumber = form.Order,
                            PerformedBy = form.PerformedBy,
                            Sections = sections.ToArray()
                        }
                    };

                    // Each asset attribute is matched by id to its loaded definition. Attributes
                    // with no definition are left out of the report.
                    var reportAssetAttributes = new List<SafetyReportModelAtribute>();

                    if (asset.Attributes != null)
                    {
                        foreach (var assetAttribute in asset.Attributes)
                        {
                            var attribute = attributes.FirstOrDefault(x => x.Id == assetAttribute.Id);

                            if (attribute != null)
                            {
                                // Uom is empty when no unit is set. Data defaults to the raw
                                // value's string, or null when there is no value.
                                var reportAttribute = new SafetyReportModelAtribute
                                {
                                    Uom = (!assetAttribute.UnitOfMeasurement.HasValue ? string.Empty : assetAttribute.UnitOfMeasurement.Value.ToString()),
                                    Description = attribute.Name,
                                    Data = assetAttribute.Value?.ToString()
                                };

                                if (assetAttribute.Value != null)
                                {
                                    // Date and DateTime values are re-parsed with DateTime.Parse
                                    // and reformatted, Date with dateFormat and DateTime with
                                    // dateTimeFormat. A value that cannot be parsed throws a
                                    // FormatException and ends report generation.
                                    if (attribute.DataType == AttributeDataType.Date || attribute.DataType == AttributeDataType.DateTime)
                                    {
                                        reportAttribute.Data = DateTime.Parse(assetAttribute.Value.ToString()).ToString(attribute.DataType == AttributeDataType.Date ? dateFormat : dateTimeFormat);
                                    }
                                }

                                reportAssetAttributes.Add(reportAttribute);
                            }
                        }
                    }

                    reportAsset.Attributes = reportAssetAttributes.ToArray();

                    assetList.Add(reportAsset);
                }
            }

            // AssetList is an empty array when no form had a matching asset.
            reportData.AssetList = assetList.ToArray();

            return reportData;
        }
    }
}
