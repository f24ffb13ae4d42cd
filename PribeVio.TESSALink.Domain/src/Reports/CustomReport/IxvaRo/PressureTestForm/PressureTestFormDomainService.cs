/*
 * Builds the pressure-test report. It searches the forms that match the input parameters, keeps
 * the newest form for each asset, and maps that form's sections, asset attributes, signatures and
 * attachments into a PressureTestReportModel. That model is then rendered through a Word template.
 * Generate is the entry point: it caps the search at 5000 forms and passes the result to
 * ConvertToReportData, which gathers preferences, assets, theme and attachment labels and builds
 * one report item per asset. XMlDeserialize reads a certificate XML file to obtain the test
 * number. Every image link (logos, signatures, test chart) is built from the file repository base
 * URL, the tenant and one SAS token shared by the whole report.
 */
namespace PribeVio.TESSALink.Domain.Reports.CustomReport.IxvaRo.PressureTestForm {
    #region usings

    using PribeVio.Ignite;
    using PribeVio.Ignite.Domain.Files;
    using PribeVio.Ignite.Jobs.Reporting;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Domain.Reports.Safety;
    using PribeVio.TESSALink.Domain.Themes;
    using PribeVio.TESSALink.Model.AttachmentLabels;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;
    using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo.PressureTestForm;
    using PribeVio.TESSALink.Model.Tenants;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Report service for the pressure-test template, parameterised by
    /// IPressureTestReportInputParameters; the base class supplies the report engine, unit of work
    /// and TemplateFileName.
    /// </summary>
    public class PressureTestFormDomainService : ReportDomainService<IPressureTestReportInputParameters>, IPressureTestFormDomainService {
        /// <summary>
        /// The name under which the report model is registered in the data source passed to the
        /// report engine together with the template.
        /// </summary>
        private const string dataSourceName = "BRIVODORPressureTest";

        private readonly ApplicationOptions _applicationOptions;

        private readonly IAssetDomainService _assetDomainService;

        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;

        private readonly IFileDomainService _fileDomainService;

        private readonly IFormDomainService _formDomainService;

        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;

        private readonly IThemeDomainService _themeDomainService;

        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        private int TimeZoneOffset;

        public PressureTestFormDomainService(
            IApplicationContext applicationContext,
            IReport report,
            IFormDomainService formDomainService,
            IAssetDomainService assetDomainService,
            IFileDomainService fileDomainService,
            IThemeDomainService themeDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService,
            IAttachmentLabelDomainService attachmentLabelDomainService,
            IUserPreferencesDomainService userPreferencesDomainService,
            ICurrentUser currentUser
        ) : base(applicationContext, report, fileDomainService, currentUser) {
            // Template file handed to Report.Generate; it is set here so that every call to
            // Generate renders the same document.
            base.TemplateFileName = "BRIVODORPressureTest.docx";

            // Each injected service is required, and a null one throws TESSALinkException carrying
            // the parameter name.
            this._formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));

            this._assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));

            this._fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));

            this._themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));

            // Options are read once at construction, so later changes to the options value are not
            // seen by this instance.
            this._applicationOptions = applicationContext.ApplicationOptions.Value;

            this._attachmentLabelDomainService = attachmentLabelDomainService ?? throw new TESSALinkException(nameof(attachmentLabelDomainService));

            this._tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));

            this._userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
        }

        /// <summary>
        /// Searches, converts and renders in sequence, returning the generated file bytes in the
        /// requested output format.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, IPressureTestReportInputParameters inputParameter) {
            this.TimeZoneOffset = inputParameter.TimeZoneOffset;

            var pageSizeLimit = 5000;

            var criteria = PressureTestReportUtils.BuildSearchExpression(inputParameter);

            criteria.PageNumber = 1;
            // Asking for one more than the limit shows whether the limit is exceeded without
            // counting. With a limit of 5000, a page size of 5001 returns 5001 forms only when at
            // least 5001 match, which triggers the exception below.
            criteria.PageSize = pageSizeLimit + 1;

            var forms = await this._formDomainService.Search(tenantId, criteria, true, inputParameter.SearchAssetCurrentState);
            if (forms.Length > pageSizeLimit) {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // The optional report template id chooses which theme template supplies the header and
            // footer logos.
            var reportData = await this.ConvertToReportData(tenantId, forms, inputParameter.ReportTemplateId);

            // Wraps the model together with the input parameters under the data-source name
            // expected by the template.
            var dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            return await this.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, dataSource);
        }

        private async Task<PressureTestReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId) {
            var userPreferences = await this._userPreferencesDomainService.GetPreferences();
            // Both formats come from the user's date preference, with "MM/dd/yyyy" as the
            // fallback. The date format is used for completed dates and the date-time format for
            // the print date.
            var dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
            var dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            // Assets for every form are loaded in one call; each report item later finds its asset
            // by id in this array.
            var assets = await this._assetDomainService.GetByIds(tenantId, forms.Select(x => x.Asset.Id).ToArray(), true, true, false);

            // One SAS token is generated per report and appended to every image URL built below.
            var sasToken = this.UnitOfWork.GetFileRepository<PribeVio.Ignite.Domain.Files.File>().GenerateSasToken(null);

            var theme = await this._themeDomainService.GetCurrent(tenantId);
            // With no template id, the theme's default template is used. If no template matches,
            // reportTemplate is null and the report has no logos.
            var reportTemplate = string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate) : theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId));

            var tenantPreferences = await this._tenantPreferencesDomainService.GetByTenant(tenantId);
            PressureTestReportModel pressureTestReportModel = null;
            // Logos are set only when a report template was found; otherwise both image URLs are
            // null.
            pressureTestReportModel = new PressureTestReportModel {
                HeaderImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken) : null,
                FooterImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken) : null,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };



            // Sorting newest-first before grouping makes the first element of each group the
            // latest form for that asset. For example, forms for asset A created at times 1 and 3
            // leave only the time-3 form. GroupBy keeps groups in the order their first element
            // appears, so items come out ordered by their newest form.
            var groupedForms = forms.OrderByDescending(x => x.CreatedDate).GroupBy(x => x.Asset.Id).Select(x => x.FirstOrDefault());
            var reportItems = new List<PressureTestReportModelForm>();
            foreach (var form in groupedForms) {
                var reportItem = new PressureTestReportModelForm();
                // Null when the form has no completed date. The same string fills the test date
                // and both sign-off dates.
                var completedDate = form.CompletedDate?.ToString(dateFormat);
                var asset = assets.FirstOrDefault(x => x.Id == form.Asset.Id);

                reportItem.BrivodorJobNo = form.Order;
                // Starts empty and is replaced only when a certificate XML is found and read.
                reportItem.TestNo = "";
                reportItem.Client = form.Asset.Owner.Name;
                reportItem.ClientPO = form.CustPO;
                // The time the report is generated, in UTC, not a date taken from the form.
                reportItem.Date = DateTime.UtcNow.ToString(dateTimeFormat);
                reportItem.AssetCharacteristics.AssetNumber = form.Asset.Number;
                reportItem.AssetCharacteristics.Location = form.Asset.Location.Name;

                // Attributes are matched by exact name, and a missing attribute leaves its
                // characteristic null.
                if (asset.Attributes != null && asset.Attributes.Length > 0) {
                    reportItem.AssetCharacteristics.InsideDia = asset.Attributes.FirstOrDefault(x => x.Attribute?.Name == "Inside Dia.")?.Value?.ToString();
                    reportItem.AssetCharacteristics.LengthOA = asset.Attributes.FirstOrDefault(x => x.Attribute?.Name == "Length O/A")?.Value?.ToString();
                    reportItem.AssetCharacteristics.FittingA = asset.Attributes.FirstOrDefault(x => x.Attribute?.Name == "Fitting A")?.Value?.ToString();
                    reportItem.AssetCharacteristics.FittingB = asset.Attributes.FirstOrDefault(x => x.Attribute?.Name == "Fitting B")?.Value?.ToString();
                    reportItem.AssetCharacteristics.Duty = asset.Attributes.FirstOrDefault(x => x.Attribute?.Name == "Duty")?.Value?.ToString();
                }

                foreach (var formSection in form.FormSections) {
                    // Section names are compared case-sensitively. If two sections share a name,
                    // the later one overwrites the values from the earlier one.
                    if (formSection.Name.Equals("Test Report Details")) {
                        reportItem.TestReportDetails.TestDate = completedDate;
                        reportItem.TestReportDetails.TestSpecifications = formSection.GetValueByFormFieldName("Test Specifications");
                        reportItem.TestReportDetails.Mawp = formSection.GetValueByFormFieldName("MAWP");
                        reportItem.TestReportDetails.TestDuration = formSection.GetValueByFormFieldName("Test Duration");
                        reportItem.TestReportDetails.TestMedium = formSection.GetValueByFormFieldName("Test Medium");
                        reportItem.TestReportDetails.TestDescription = formSection.GetValueByFormFieldName("Test Description");
                        reportItem.TestReportDetails.TestLocation = formSection.GetValueByFormFieldName("Test Location");
                        reportItem.TestReportDetails.TestProcedure = formSection.GetValueByFormFieldName("Test Procedure");
                        // Joins the two fields with " / ", so Min TP "100" and Max TP "150" give
                        // "100 / 150".
                        reportItem.TestReportDetails.MinMaxTP = $"{formSection.GetValueByFormFieldName("Min TP")} / {formSection.GetValueByFormFieldName("Max TP")}";
                    }
                    if (formSection.Name.Equals("Reference Equipment")) {
                        reportItem.ReferenceEquipment.TransducerId = formSection.GetValueByFormFieldName("Transducer ID");
                        reportItem.ReferenceEquipment.SerialNumber = formSection.GetValueByFormFieldName("Serial No");
                        reportItem.ReferenceEquipment.PressureRange = formSection.GetValueByFormFieldName("Pressure Range");
                        reportItem.ReferenceEquipment.CalibrationExpiryDate = formSection.GetValueByFormFieldName("Calibration Expiry Date");
                    }
                    if (formSection.Name.Equals("Test Sign Off")) {
                        // A signature is read only when a field whose name contains the label
                        // exists. A signature without an internal file name yields an empty string
                        // instead of a URL.
                        if (formSection.FormFields.Any(x => x.Name.Contains("Manager Signature"))) {
                            var signatureTM = formSection.GetSignatureByFormFieldName("Manager Signature");
                            reportItem.TestSignOff.SignatureTM = signatureTM?.InternalName != null ? SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl,
                                                     tenantId, signatureTM.InternalName, sasToken) : string.Empty;
                        }
                        if (formSection.FormFields.Any(x => x.Name.Contains("Tech Signature"))) {
                            var signatureTT = formSection.GetSignatureByFormFieldName("Tech Signature");
                            reportItem.TestSignOff.SignatureTT =
                                signatureTT?.InternalName != null ? SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl,
                                                    tenantId, signatureTT.InternalName, sasToken) : string.Empty;
                        }
                        // The technician value fills both the details block and the sign-off
                        // block.
                        reportItem.TestReportDetails.TestTechnician = formSection.GetValueByFormFieldName("Test Technician");
                        reportItem.TestSignOff.TestTechnician = formSection.GetValueByFormFieldName("Test Technician");
                        reportItem.TestSignOff.DateTT = completedDate;
                        reportItem.TestSignOff.TechnicalManager = formSection.GetValueByFormFieldName("Technical Manager");
                        reportItem.TestSignOff.DateTM = completedDate;
                        reportItem.TestSignOff.Comments = formSection.GetValueByFormFieldName("Comments");
                        // The test result shown is the form's status, not a field value.
                        reportItem.TestSignOff.TestResult = form.Status;
                    }
                }

                // Attachment lookups run only for forms that have attachments, and they search
                // labels again for each form.
                if (form.Attachments != null && form.Attachments.Length > 0) {
                    // Finds a label named "test chart" (ignoring case and surrounding spaces) that
                    // is either global (no tenant) or belongs to the form's tenant.
                    var attachmentLabelTestChart = (await _attachmentLabelDomainService.Search(Tenant.Any, x => (x.TenantId == null || x.TenantId == ((Form)form).TenantId) && x.Name.ToLower().Trim() == "test chart")).FirstOrDefault();
                    if (attachmentLabelTestChart != null) {
                        // The preferred chart is the newest-effective .jpg carrying the test-chart
                        // label whose name does not contain "enhanced"; the extension and
                        // "enhanced" checks ignore case.
                        var testChart = form.Attachments
                              .Where(n => n.EffectiveDate.HasValue && n.Name != null && n.Name.ToLowerInvariant().EndsWith(".jpg")
                                          && !n.Name.ToLowerInvariant().Contains("enhanced") &&
                                          n.AttachmentLabelId == attachmentLabelTestChart.Id).OrderByDescending(n => n.EffectiveDate.Value)
                              .FirstOrDefault();
                        // The fallback takes the first .jpg whose name contains the order number
                        // (ignoring case) and ignores the label and effective date. Its extension
                        // check is case-sensitive, so a name ending ".JPG" is found only by the
                        // first query.
                        if (testChart == null && form.Order != null) {
                            testChart = form.Attachments.Where(
                                n => n.Name != null && n.Name.ToLowerInvariant().Contains(form.Order.ToLowerInvariant())
                                                    && n.Name.EndsWith(".jpg")).FirstOrDefault();
                        }
                        // With a label but no matching attachment, the chart URL is an empty
                        // string. Without a label, TestChart is left unset.
                        reportItem.TestChart = testChart?.InternalName != null ? SafetyReportUtils.GetImageURL(this._applicationOptions.FileRepositoryBaseUrl,
                                                tenantId, testChart.InternalName, sasToken) : string.Empty;
                    }

                    // Same label rule as the test chart, for "certificate" labels; the matching
                    // attachments below are XML files.
                    var attachmentLabelCertificate = (await _attachmentLabelDomainService.Search(Tenant.Any, x => (x.TenantId == null || x.TenantId == ((Form)form).TenantId) && x.Name.ToLower().Trim() == "certificate")).FirstOrDefault();
                    if (attachmentLabelCertificate != null) {
                        var certificate = form.Attachments
                             .Where(n => n.EffectiveDate.HasValue && n.Name != null && n.Name.ToLowerInvariant().EndsWith(".xml")
                                         && !n.Name.ToLowerInvariant().Contains("enhanced")
                                         && n.AttachmentLabelId == attachmentLabelCertificate.Id).OrderByDescending(n => n.EffectiveDate.Value)
                             .FirstOrDefault();
                        // Fallback by order number, as for the test chart, requiring a
                        // case-sensitive ".xml" ending.
                        if (certificate == null && form.Order != null) {
                            certificate =  form.Attachments.Where(
                                n => n.Name != null && n.Name.ToLowerInvariant().Contains(form.Order.ToLowerInvariant())
                                                    && n.Name.EndsWith(".xml")).FirstOrDefault();
                        }
                        if (certificate?.InternalName != null) {
                            // The certificate is fetched as base64 from the form's tenant file
                            // store, decoded to bytes, and parsed to take Header.TestNumber as the
                            // test number.
                            var file = Convert.FromBase64String(await this._fileDomainService.GetFileBase64(((Form)form).TenantId, certificate.InternalName));
                            reportItem.TestNo = file == null ? string.Empty : XMlDeserialize<XmlPressureTest>(file)?.Header.TestNumber;
                        }
                    }
                }
                reportItems.Add(reportItem);
            }

            // Marks only the final item, so the template can tell the last page apart; an empty
            // result marks nothing.
            if (reportItems.Any()) {
                reportItems.Last().LastPage = true;
            }

            pressureTestReportModel.PressureTestReportModelForm = reportItems.ToArray();
            return pressureTestReportModel;
        }

        /// <summary>
        /// Deserialises a byte array into T with XmlSerializer, disposing the stream and reader on
        /// return.
        /// </summary>
        private T XMlDeserialize<T>(byte[] file) {
            using (MemoryStream memStreamFile = new MemoryStream(file)) {
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                // DTD processing is prohibited and no resolver is set, so a document with a DTD
                // makes the reader throw instead of resolving external content; that exception
                // propagates to Generate.
                using (XmlReader reader = XmlReader.Create(memStreamFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
                    return (T)deserializer.Deserialize(reader);
                }
            }
        }
    }
}
