/*
 * Builds a pressure-test report document for one tenant from a set of forms and the assets they
 * belong to. Generate picks the forms, then loads their form types, their assets in batches of
 * 200, and the attributes those assets reference. It also finds the "test chart" attachment label
 * and resolves header and footer logo URLs from the current theme's report template.
 * ConvertToReportData turns each form whose asset was loaded into one report entry, using
 * GetChartImage to pick the chart image. The model is then rendered against the .docx template in
 * the requested output format. Generate sets the TimeZoneOffset field that the conversion reads,
 * so it must run before ConvertToReportData.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.Ignite.Synchronization;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Mirivik;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.AttachmentLabels;
using AttachmentLabel = PribeVio.TESSALink.Model.AttachmentLabels.AttachmentLabel;
using User = PribeVio.TESSALink.Model.Users.User;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Mirivik
{
    public sealed class MirivikPressureTestReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IMirivikPressureTestReportDomainService
    {
        /// <summary>
        /// Name under which the report model is handed to ReportDataSource.CreateNew, alongside the
        /// input parameters.
        /// </summary>
        const string dataSourceName = "MirivikPressureTestReport";

        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Resolves each dependent domain service through the proxy. The attachment label,
        /// attribute and form type services are requested for the current application mode; the
        /// others are requested without a mode.
        /// </summary>
        public MirivikPressureTestReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template name that Generate passes to Report.Generate when rendering the output.
            this.TemplateFileName = "MirivikPressureTestReport.docx";

            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(applicationMode.Mode);
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();

            _currentUser = currentUser;
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        /// <summary>
        /// Copied from the input at the start of Generate and applied to every date the conversion
        /// formats, including the report date.
        /// </summary>
        private int TimeZoneOffset;
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            IForm[] forms = new IForm[] { };
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            // The first non-empty source wins, in this order: explicit forms, form ids, asset ids,
            // then a search. For example, if both Ids and AssetIds are supplied, AssetIds is
            // ignored.
            if (inputParameter.Forms != null && inputParameter.Forms.Length > 0)
            {
                forms = inputParameter.Forms;
            }
            else if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                forms = await _formDomainService.GetByIds(tenantId, inputParameter.Ids);
            }
            else if (inputParameter.AssetIds != null && inputParameter.AssetIds.Length > 0)
            {
                forms = await _formDomainService.GetByAssetIds(tenantId, inputParameter.AssetIds, true);
            }
            else
            {
                SearchCriteria<Form> searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
                int pageSizeLimit = 5000;
                searchCriteria.PageNumber = 1;
                // Asks for one row more than the limit so an oversized result can be detected
                // without counting. If 5001 forms come back, the report is refused; exactly 5000
                // still passes.
                searchCriteria.PageSize = pageSizeLimit + 1;
                forms = await _formDomainService.Search(tenantId, searchCriteria, true, inputParameter.SearchAssetCurrentState);
                if (forms.Length > pageSizeLimit)
                {
                    throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
                }
            }

            IFormType[] formTypes = new IFormType[] { };
            List<IAsset> assets = new List<IAsset>();
            IAttribute[] attributes = new IAttribute[] { };
            // With no forms, all lookups are skipped and empty arrays flow into the conversion,
            // which then yields an empty AssetList.
            if (forms.Length > 0)
            {
                formTypes = await _formTypeDomainService.GetByIds(tenantId, forms.Select(n => n.FormTypeId).Distinct().ToArray());
                // Forms without an asset contribute no id, and duplicates are removed so each
                // asset is fetched only once even when several forms share it.
                List<string> assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();
                int pageIndex = 0;
                int pageSize = 200;
                int totalCount = assetIds.Count();
                // pageIndex is an offset into assetIds that advances by pageSize. For example, 450
                // ids are fetched as 0–199, 200–399 and 400–449, which takes three GetByIds calls.
                while (pageIndex < totalCount)
                {
                    IAsset[] assetsResult = await _assetDomainService.GetByIds(tenantId, assetIds.Skip(pageIndex).Take(pageSize).ToArray(), true, false, false);
                    assets.AddRange(assetsResult);
                    pageIndex += pageSize;
                }

                List<string> attributeIds = new List<string>();
                // Gathers the attribute ids from every loaded asset that has attributes. The same
                // id can appear several times here; duplicates are dropped in the call below.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n => attributeIds.AddRange(n.Attributes.Select(x => x.Id)));

                // Still called when no loaded asset has attributes, in which case it receives an
                // empty array.
                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            // Matches labels that are either global (null TenantId) or owned by this tenant,
            // comparing the lower-cased, trimmed name with "test chart".
            IAttachmentLabel[] tempTestChartAttachmentLabel = await _attachmentLabelDomainService.Search(Tenant.Any, x => (x.TenantId == null || x.TenantId == tenantId) && x.Name.ToLower().Trim() == "test chart");
            // When several labels match, the first one returned is used. When none match, the
            // result is null, and GetChartImage then yields no chart for any form.
            IAttachmentLabel testChartAttachmentLabel = tempTestChartAttachmentLabel.FirstOrDefault();

            // A single SAS token is generated here and appended to every image URL built for this
            // report: logos, signatures, field attachments and charts.
            string sasToken = this.UnitOfWork.GetFileRepository<File>().GenerateSasToken(null);
            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            // Uses the template whose id was requested, otherwise the one flagged as default. If
            // neither exists, reportTemplate is null and both logo URLs stay null.
            ReportTemplate reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            string headerImage = null; string footerImage = null;
            if (reportTemplate != null)
            {
                headerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken);
                footerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken);
            }

            // The report is attributed to the current user's name, and the asset list is passed as
            // an array for lookup by id.
            MirivikTestPressureReportModel reportModel = await this.ConvertToReportData(tenantId, _currentUser.Name, forms, formTypes, testChartAttachmentLabel, assets.ToArray(), attributes, headerImage, footerImage, sasToken);
            var dataSources = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportModel);
            return await this.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, dataSources);
        }

        /// <summary>
        /// Builds one MirivikTestPressureModelAsset per form, in input order. A form whose asset is
        /// missing, or whose asset was not loaded, is left out entirely. An asset used by two forms
        /// therefore appears twice, once with each form's details.
        /// </summary>
        private async Task<MirivikTestPressureReportModel> ConvertToReportData(string tenantId, string userName, IForm[] forms, IFormType[] formTypes, IAttachmentLabel testChartAttachmentLabel, IAsset[] assets, IAttribute[] attributes, string headerImage, string footerImage, string sasToken)
        {
            IUserPreferences userPreferences = await _userPreferencesDomainService.GetPreferences();
            // Both formats come from the user's DateFormatPreference, with "dd/MM/yyyy" as the
            // fallback. dateFormat is used for date-only values and dateTimeFormat for timestamps.
            string dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "dd/MM/yyyy");
            string dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "dd/MM/yyyy");
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            MirivikTestPressureReportModel data = new MirivikTestPressureReportModel()
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = SafetyReportUtils.GetDateWithTimeZoneOffset(DateTime.UtcNow, TimeZoneOffset, dateTimeFormat),
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages,
            };
            List<MirivikTestPressureModelAsset> assetFormList = new List<MirivikTestPressureModelAsset>();
            // Each IForm is cast to the concrete Form so its sections, fields and attachments can
            // be read.
            foreach (Form form in forms)
            {
                // Matches the loaded asset by id. The null check on form.Asset inside the
                // predicate makes asset null for forms without an asset, and the form is then
                // skipped.
                IAsset asset = assets.FirstOrDefault(n => form.Asset != null && ((Asset)n).Id == form.Asset.Id);
                if (asset != null)
                {
                    IFormType formType = formTypes.FirstOrDefault(n => ((FormType)n).Id == form.FormTypeId);

                    List<MirivikTestPressureReportModelSection> formSectionList = new List<MirivikTestPressureReportModelSection>();
                    if (form.FormSections != null)
                    {
                        foreach (FormSection formSection in form.FormSections)
                        {
                            List<SafetyReportModelField> formFieldList = new List<SafetyReportModelField>();
                            if (formSection.FormFields != null)
                            {
                                // Every field in the section becomes one report row, with its
                                // value formatted and its signature and image attachments turned
                                // into URLs.
                                foreach (FormField reportTestItem in formSection.FormFields)
                                {
                                    // A signature URL is built only when the signature has an
                                    // internal file name; otherwise the row gets an empty string.
                                    string signature = (reportTestItem.Signature != null && reportTestItem.Signature.InternalName != null) ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, reportTestItem.Signature.InternalName, sasToken) : string.Empty;
                                    // The single attachment counts only when its content type
                                    // contains "image". For example, "image/png" qualifies, while
                                    // "application/pdf" produces an empty string.
                                    string attachment = (reportTestItem.Attachment != null && reportTestItem.Attachment.InternalName != null && !string.IsNullOrEmpty(reportTestItem.Attachment.ContentType) && reportTestItem.Attachment.ContentType.Contains("image")) ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, reportTestItem.Attachment.InternalName, sasToken) : string.Empty;
                                    // Applies the same image filter to the attachment collection
                                    // and keeps only the qualifying URLs.
                                    string[] attachments = (reportTestItem.Attachments != null && reportTestItem.Attachments.Any())
                                        ? reportTestItem.Attachments.Where(x => x.InternalName != null && !string.IsNullOrEmpty(x.ContentType) && x.ContentType.Contains("image")).Select(x => SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, x.InternalName, sasToken)).ToArray()
                                        : Array.Empty<string>();

                                    string valueToDisplay = reportTestItem.Value?.ToString() ?? string.Empty;
                                   // Date and DateTime fields that parse are shifted by the time
                                   // zone offset and shown with dateTimeFormat, even for Date
                                   // fields. Values that don't parse keep their raw text.
                                   if(reportTestItem.Type == PribeVio.TESSALink.Model.FormTemplates.FormFieldType.Date || reportTestItem.Type == PribeVio.TESSALink.Model.FormTemplates.FormFieldType.DateTime)
                                    {
                                        if(DateTime.TryParse(valueToDisplay, out DateTime result))
                                        {
                                            valueToDisplay = SafetyReportUtils.GetDateWithTimeZoneOffset(result, TimeZoneOffset, dateTimeFormat);
                                        }
                                    }

                                    // When the single attachment is not a usable image, Attachment
                                    // falls back to the first image URL in Attachments, or to an
                                    // empty string if there is none.
                                    formFieldList.Add(new SafetyReportModelField()
                                    {
                                        FieldDescription = reportTestItem.Name,
                                        Notes = reportTestItem.Notes,
                                        Result = valueToDisplay,
                                        Signature = signature,
                                        Attachment = string.IsNullOrEmpty(attachment) ? (attachments != null && attachments.Any() ? attachments.First() : string.Empty) : attachment,
                                        Attachments = attachments,
                                    });
                                }
                            }

                            MirivikTestPressureReportModelSection mirivikTestPressureReportModelSection = new MirivikTestPressureReportModelSection()
                            {
                                SectionName = formSection.Name,
                                Fields = formFieldList.ToArray(),
                            };

                            formSectionList.Add(mirivikTestPressureReportModelSection);
                        }
                    }

                    // The confirmation section is found by its trimmed, case-insensitive name.
                    // Without it, both signature URLs stay empty strings.
                    FormSection confirmationSection = form.FormSections?.FirstOrDefault(n => n.Name.Trim().ToLower().Equals("confirmation"));
                    string tempInspectorSignature = string.Empty;
                    string tempTechnicianSignature = string.Empty;
                    if (confirmationSection != null)
                    {
                        // Signatures are looked up by field name inside the confirmation section,
                        // and a URL is produced only when an internal file name is present.
                        Attachment inspectorSignature = SafetyReportUtils.GetSignatureByFormFieldName(confirmationSection, "Inspector Signature");
                        if (inspectorSignature != null && !string.IsNullOrEmpty(inspectorSignature.InternalName))
                        {
                            tempInspectorSignature = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, inspectorSignature.InternalName, sasToken);
                        }

                        Attachment technicianSignature = SafetyReportUtils.GetSignatureByFormFieldName(confirmationSection, "Technician Signature");
                        if (technicianSignature != null && !string.IsNullOrEmpty(technicianSignature.InternalName))
                        {
                            tempTechnicianSignature = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, technicianSignature.InternalName, sasToken);
                        }
                    }

                    // The four named sections are picked from formSectionList by trimmed,
                    // lower-cased name; "test bench field" maps to TestbenchSection. A missing
                    // section is replaced by an empty one carrying its display name, so the
                    // template always receives all four. FormName prefers ReportTitle over Name.
                    // Asset and completion dates are formatted with the date-only format.
                    MirivikTestPressureModelAsset modelAsset = new MirivikTestPressureModelAsset()
                    {
                        AssetNumber = asset.Number,
                        Tags = asset.Tags != null && asset.Tags.Any() ? asset.Tags.Select(n => n.Name).ToArray() : new string[] { },
                        Description = asset.Description,
                        ExpirationDate = asset.ExpiryDate.HasValue ? SafetyReportUtils.GetDateWithTimeZoneOffset(asset.ExpiryDate.Value, TimeZoneOffset, dateFormat) : string.Empty,
                        Location = asset.Location != null ? asset.Location.Name : string.Empty,
                        Manufacturer = asset.Manufacturer != null ? asset.Manufacturer.Name : string.Empty,
                        ManufacturerDate = asset.DateOfManufacture.HasValue ? SafetyReportUtils.GetDateWithTimeZoneOffset(asset.DateOfManufacture.Value, TimeZoneOffset, dateFormat) : string.Empty,
                        ModelNumber = asset.ModelNumber,
                        Owner = asset.Owner != null ? asset.Owner.Name : string.Empty,
                        PartNumber = asset.PartNumber,
                        SerialNumber = asset.SerialNumber,
                        FormDetails = new MirivikTestPressureModelFormDetails()
                        {
                            CustPONumber = form.CustPO,
                            DateCompleted = form.CompletedDate.HasValue ? SafetyReportUtils.GetDateWithTimeZoneOffset(form.CompletedDate.Value, TimeZoneOffset, dateFormat) : string.Empty,
                            FormName = !string.IsNullOrEmpty(form.ReportTitle) ? form.ReportTitle : form.Name,
                            FormResult = form.Status.ToString(),
                            FormType = formType != null ? formType.Name : string.Empty,
                            OrderNumber = form.Order,
                            PerformedBy = form.PerformedBy,
                            TestDataSection = formSectionList.FirstOrDefault(n => n.SectionName.Trim().ToLower().Equals("test data")) ?? new MirivikTestPressureReportModelSection() { SectionName = "Test Data" },
                            TestIdentificationSection = formSectionList.FirstOrDefault(n => n.SectionName.Trim().ToLower().Equals("test identification")) ?? new MirivikTestPressureReportModelSection() { SectionName = "Test Identification" },
                            TestInstrumentInformationSection = formSectionList.FirstOrDefault(n => n.SectionName.Trim().ToLower().Equals("test instrument information")) ?? new MirivikTestPressureReportModelSection() { SectionName = "Test Instrument Information" },
                            TestbenchSection = formSectionList.FirstOrDefault(n => n.SectionName.Trim().ToLower().Equals("test bench field")) ?? new MirivikTestPressureReportModelSection() { SectionName = "Test Bench Field" },
                            TestChart = GetChartImage(form, testChartAttachmentLabel, sasToken),
                            InspectorName = SafetyReportUtils.GetValueByFormFieldName(confirmationSection, "Inspector Name"),
                            InspectorSignature = tempInspectorSignature,
                            TechnicianName = SafetyReportUtils.GetValueByFormFieldName(confirmationSection, "Technician Name"),
                            TechnicianSignature = tempTechnicianSignature,
                        },
                    };

                    // Only asset attributes whose definition was loaded into attributes are
                    // reported; others are skipped silently.
                    List<SafetyReportModelAtribute> assetAttributes = new List<SafetyReportModelAtribute>();
                    if (asset.Attributes != null)
                    {
                        foreach (Model.Assets.AssetAttribute assetAttribute in asset.Attributes)
                        {
                            IAttribute attribute = attributes.FirstOrDefault(x => ((Model.Attributes.Attribute)x).Id == assetAttribute.Id);
                            if (attribute != null)
                            {
                                SafetyReportModelAtribute atribute = new SafetyReportModelAtribute()
                                {
                                    Uom = assetAttribute.UnitOfMeasurement != null ? assetAttribute.UnitOfMeasurement.ToString() : string.Empty,
                                    Description = attribute.Name,
                                    Data = assetAttribute.Value?.ToString(),
                                };
                                // Date attributes use dateFormat and DateTime attributes use
                                // dateTimeFormat, both after applying the offset. Parse is used
                                // here rather than TryParse, so the stored value must be a
                                // parseable date. Attributes of other types keep the ToString
                                // value set above.
                                if (assetAttribute.Value != null)
                                {
                                    if (attribute.DataType == AttributeDataType.Date || attribute.DataType == Model.Attributes.AttributeDataType.DateTime)
                                    {
                                        DateTime dateValue = DateTime.Parse(assetAttribute.Value.ToString());
                                        string format = attribute.DataType == Model.Attributes.AttributeDataType.Date ? dateFormat : dateTimeFormat;
                                        atribute.Data = SafetyReportUtils.GetDateWithTimeZoneOffset(dateValue, TimeZoneOffset, format);
                                    }
                                }

                                assetAttributes.Add(atribute);
                            }
                        }
                    }
                    // Assigned after the initializer because the attribute list is built from the
                    // asset once the entry exists.
                    modelAsset.Attributes = assetAttributes.ToArray();

                    assetFormList.Add(modelAsset);
                }
            }
            // Holds only the entries for forms that had a loaded asset; an input with no such
            // forms gives an empty array.
            data.AssetList = assetFormList.ToArray();
            return data;
        }

        /// <summary>
        /// Returns a URL for the form's chart image, or null. It returns null when the form has no
        /// attachments, no label was found, or no candidate has an internal file name.
        /// </summary>
        private string GetChartImage(Form form, IAttachmentLabel testChartAttachmentLabel, string sasToken)
        {
            if (form.Attachments != null && testChartAttachmentLabel != null && form.Attachments.Any())
            {
                Attachment chartAttachment = null;
                // Among attachments carrying the test chart label, keeps those with an effective
                // date, a name ending in .jpg or .png (case-insensitive), and no "enhanced" in the
                // name. It then takes the most recent by effective date.
                try
                {
                    chartAttachment = form.Attachments.Where(n => n != null && n.EffectiveDate.HasValue && n.Name != null && (n.Name.ToLowerInvariant().EndsWith(".jpg") || n.Name.ToLowerInvariant().EndsWith(".png")) && !n.Name.ToLowerInvariant().Contains("enhanced") && n.AttachmentLabelId == ((AttachmentLabel)testChartAttachmentLabel).Id).OrderByDescending(n => n.EffectiveDate.Value).FirstOrDefault();
                }
                catch (Exception)
                {
                    // Any exception during selection, such as the explicit cast failing when the
                    // label is not an AttachmentLabel, yields no chart rather than failing the
                    // whole report.
                    return null;
                }

                // The order-number match is case-insensitive, but the extension check here is
                // case-sensitive. For example, with order "PO-17", "chart_po-17.jpg" matches,
                // while "chart_PO-17.JPG" does not.
                if (chartAttachment == null && form.Order != null)
                {
                    //Fall back to a JPEG image named after the order number.
                    chartAttachment = form.Attachments.FirstOrDefault(n => n != null && n.Name != null && n.Name.ToLowerInvariant().Contains(form.Order.ToLowerInvariant()) && n.Name.EndsWith(".jpg"));
                }

                // A chosen attachment without an internal file name cannot be turned into a URL,
                // so the method falls through to return null.
                if (chartAttachment != null && chartAttachment.InternalName != null)
                {
                    return SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, chartAttachment.InternalName, sasToken);
                }
            }

            return null;
        }
    }
}
