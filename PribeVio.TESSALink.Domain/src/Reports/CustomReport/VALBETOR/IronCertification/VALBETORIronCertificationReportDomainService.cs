/*
 * Builds an iron certification and pressure test report for a set of forms. Generate picks the
 * forms from the input, loads the assets and attributes they reference, resolves logo URLs from
 * the tenant theme and reads the user's date format. ConvertToReportData groups the forms by order
 * and asset and builds one entry per group. Each entry is filled from that group's newest Iron
 * Certification form and newest Pressure Test form, reading field values through their tags. The
 * date formats are instance fields set in Generate before conversion, so the fill methods depend
 * on that call order, and the finished model goes to the base report engine with a .docx template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Documents;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Reports.CustomReport.VALBETOR;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.VALBETOR.IronCertification
{
    /// <summary>
    /// Report service whose result is a byte array rendered by the inherited Report from the
    /// template and one named data source.
    /// </summary>
    public class VALBETORIronCertificationReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ICPTIronCertificationReportDomainService
    {
        /// <summary>
        /// Name under which the report model is registered in the data source passed to
        /// Report.Generate.
        /// </summary>
        private const string dataSourceName = "VALBETORIronCertificationReport";
        /// <summary>
        /// Titles kept when forms are loaded by id. Their index also sets the sort rank in
        /// ConvertToReportData: Iron Certification gives 0 and Pressure Test gives 1, while any
        /// other title gets -1 from IndexOf and sorts ahead of both.
        /// </summary>
        private readonly string[] reportTitles = new[] { "Iron Certification", "Pressure Test" };
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// These formats are replaced in Generate from the user's preference and then read by the
        /// fill and field helpers. They are instance state, so their values persist across calls on
        /// the same instance.
        /// </summary>
        private string dateFormat = "MM/dd/yyyy";
        private string dateTimeFormat = "MM/dd/yyyy hh:mm:ss";
        private int TimeZoneOffset;
        /// <summary>
        /// Each injected domain service is null-checked and throws TESSALinkException carrying only
        /// the parameter name. applicationContext is dereferenced without a check, and
        /// fileDomainService is also handed to the base class.
        /// </summary>
        public VALBETORIronCertificationReportDomainService(IApplicationContext applicationContext, IReport report, IAttributeDomainService attributeDomainService, IAssetDomainService assetDomainService, IThemeDomainService themeDomainService, IFormDomainService formDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService, IFileDomainService fileDomainService, IAttachmentLabelDomainService attachmentLabelDomainService, ICurrentUser currentUser, IUserPreferencesDomainService userPreferencesDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template that Report.Generate renders at the end of Generate.
            TemplateFileName = "VALBETORIronCertificationReport.docx";

            _attributeDomainService = attributeDomainService
                                      ?? throw new TESSALinkException(
                                          $"{nameof(attributeDomainService)}");

            _assetDomainService = assetDomainService
                                  ?? throw new TESSALinkException(
                                      $"{nameof(assetDomainService)}");

            _themeDomainService = themeDomainService
                                  ?? throw new TESSALinkException(
                                      $"{nameof(themeDomainService)}");

            _formDomainService = formDomainService
                                 ?? throw new TESSALinkException(
                                     $"{nameof(formDomainService)}");

            _fileDomainService = fileDomainService
                                 ?? throw new TESSALinkException(
                                     $"{nameof(fileDomainService)}");

            _attachmentLabelDomainService = attachmentLabelDomainService
                                            ?? throw new TESSALinkException(
                                                $"{nameof(attachmentLabelDomainService)}");

            // Options are read once here, and FileRepositoryBaseUrl is the base for every logo and
            // test chart image URL.
            _applicationOptions = applicationContext.ApplicationOptions.Value;

            _tenantPreferencesDomainService = tenantPreferencesDomainService
                                              ?? throw new TESSALinkException(
                                                  $"{nameof(tenantPreferencesDomainService)}");

            _userPreferencesDomainService = userPreferencesDomainService
                                            ?? throw new TESSALinkException(
                                                $"{nameof(userPreferencesDomainService)}");
        }

        /// <summary>
        /// Loads the data, converts it to the report model and renders it in the requested output
        /// format.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            IAsset[] assets = new IAsset[] { };
            IForm[] forms = new IForm[] { };
            IAttribute[] attributes = new IAttribute[] { };
            TimeZoneOffset = inputParameter.TimeZoneOffset;

            // The first non-empty source wins: explicit Forms, then form Ids, then AssetIds, then
            // a search. Only the Ids path filters by reportTitles. Forms from the other paths keep
            // any title, and the fill methods later pick out only the titles they use.
            if (inputParameter.Forms != null && inputParameter.Forms.Any())
            {
                forms = inputParameter.Forms;
            }
            else if (inputParameter.Ids != null && inputParameter.Ids.Any())
            {
                var getResult = await _formDomainService.GetByIds(tenantId, inputParameter.Ids);
                forms = getResult.Where(c => reportTitles.Contains(c.ReportTitle)).ToArray();
            }
            else if (inputParameter.AssetIds != null && inputParameter.AssetIds.Any())
            {
                var getResult = await _formDomainService.GetByAssetIds(tenantId, inputParameter.AssetIds, true);
                forms = getResult;
            }
            else
            {
                // The search asks for one row more than the limit so that an overflow can be
                // detected. If 7000 forms match, 5001 come back and the check below throws.
                // Exactly 5000 matches pass.
                var expression = SafetyReportUtils.BuildSearchExpression(inputParameter);
                var pageSizeLimit = 5000;
                expression.PageNumber = 1;
                expression.PageSize = pageSizeLimit + 1;
                var getResult = await _formDomainService.Search(tenantId,
                    expression, true, inputParameter.SearchAssetCurrentState);
                forms = getResult;

                if (forms.Length > pageSizeLimit)
                    throw new TESSALinkException(
                        $"This report contains more than 5000 forms, please refine your search and try again.");
            }

            // Forms with no asset or an empty asset id add nothing. Distinct keeps each asset
            // loaded once even when many forms share it.
            var assetIds = forms.Where(n => n.Asset != null && !string.IsNullOrEmpty(n.Asset.Id)).Select(n => n.Asset.Id)
                .Distinct().ToList();

            // When no form has an asset, assets and attributes stay empty arrays, and the report
            // ends up with no asset entries.
            if (assetIds.Count > 0)
            {
                assets = await _assetDomainService.GetByIds(tenantId, assetIds.ToArray(), true);

                var attributeIds = new List<string>();
                // Attribute ids are gathered from every loaded asset that has attributes, and
                // duplicates are removed before the single lookup.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n =>
                {
                    attributeIds.AddRange(n.Attributes.Select(x => x.Id));
                });

                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            // One SAS token is generated and reused for the header logo, the footer logo and every
            // test chart URL.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            var tenantTheme = await _themeDomainService.GetCurrent(tenantId);
            // A template id in the input selects that template, otherwise the one flagged as
            // default is used. If neither matches, reportTemplate is null and both logo URLs below
            // are null.
            var reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId)
                ? tenantTheme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId))
                : tenantTheme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            var headerImage = reportTemplate == null ? null :
                SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId,
                    reportTemplate.ReportHeaderLogo.InternalName, sasToken);

            var footerImage = reportTemplate == null ? null :
                SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId,
                    reportTemplate.ReportFooterLogo.InternalName, sasToken);

            var userPref = await _userPreferencesDomainService.GetPreferences();

            // Both formats fall back to MM/dd/yyyy. They must be set before ConvertToReportData,
            // because the date strings built there read these fields.
            dateFormat = SafetyReportUtils.GetDateFormatPreference(userPref.DateFormatPreference, "MM/dd/yyyy");
            dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPref.DateFormatPreference, "MM/dd/yyyy");
            var reportData =
                await ConvertToReportData(tenantId, assets, forms, attributes, headerImage, footerImage, sasToken);

            var reportDataSource =
                ReportDataSource.CreateNew(dataSourceName, inputParameter as IReportInputParameter, reportData);

            // Rendering is delegated to Report with the template file and the output format from
            // the input.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }

        /// <summary>
        /// Creates the report model with logos and the tenant's page-number flags, then adds one
        /// asset entry per order-and-asset group.
        /// </summary>
        private async Task<VALBETORIronCertificationReportModel> ConvertToReportData(string tenantId, IAsset[] assets,
            IForm[] forms, IAttribute[] attributes, string headerImage, string footerImage, string sasToken)
        {
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            var reportData = new VALBETORIronCertificationReportModel
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };
            var assetList = new List<VALBETORIronCertificationReportAssetModel>();

            // Forms are sorted by order, then by their position in reportTitles, then newest
            // first, and grouped by order plus asset id. GroupBy keeps the order in which keys
            // first appear, so groups follow that sort. The same asset under two orders gives two
            // report entries. Inside each group the forms are re-sorted newest first, so First()
            // calls below pick the most recent form. A form whose Asset is null, or whose asset
            // was not loaded, has no asset to report against and is skipped.
            var groupWiseForms = forms.Where(x => x.Asset != null).OrderBy(x=>x.Order).ThenBy(c=>reportTitles.ToList().IndexOf(c.ReportTitle)).ThenByDescending(c => c.CompletedDate).GroupBy(x => new { x.Order, x.Asset.Id })
                .Select(x => new { Id = x.Key.Id, Forms = x.OrderByDescending(a => a.CompletedDate), x.Key.Order });

            // Each group yields at most one asset entry.
            foreach (var assetFormList in groupWiseForms)
            {
                // The match uses Equals on Id, so a group's asset id must equal the loaded asset's
                // id exactly, including case.
                var asset = (Asset)assets.FirstOrDefault(c => c.Id.Equals(assetFormList.Id));
                var groupForms = assetFormList.Forms.ToList();
                var order = assetFormList.Order;
                if (asset != null && groupForms.Any())
                {
                    // OrderBy puts null dates first, so Last gives the latest non-null
                    // CompletedDate. For dates null, day 3 and day 5 it gives day 5. It is null
                    // only when no form in the group has a date, and then InspectionDate is an
                    // empty string.
                    var completedDate = groupForms.OrderBy(n => n.CompletedDate).Last().CompletedDate;

                    // Technician comes from the first form of the group. After the descending
                    // sort, that is the newest dated form, because null dates sort last.
                    VALBETORIronCertificationReportAssetModel reportAsset = new VALBETORIronCertificationReportAssetModel
                    {
                        Order = order,
                        AssetNumber = asset.Number,
                        SerialNumber = asset.SerialNumber,
                        PartNumber = asset.PartNumber,
                        Manufacturer = asset.Manufacturer?.Name,
                        Description = asset.Description,
                        InspectionDate = completedDate.HasValue
                            ? groupForms.OrderBy(n => n.CompletedDate).Last().CompletedDate.Value.ToString(dateFormat)
                            : string.Empty,
                        Technician = groupForms.First().PerformedBy,
                        Location = asset.Location?.Name
                    };
                    // Both sections draw on the same group. Each fill method finds its own form by
                    // title and writes into the nested models of reportAsset.
                    FillIronCertificationForm(reportAsset.VALBETORIronCertificationModel, groupForms, asset.Attributes);

                    await FillPressureTestForm(reportAsset.VALBETORPressureTestModel, groupForms, sasToken);

                    assetList.Add(reportAsset);
                }
            }

            reportData.AssetList = assetList.ToArray();
            return reportData;
        }

        /// <summary>
        /// The first form titled iron certification (case and surrounding spaces ignored) is used.
        /// Because groupForms is sorted newest first, this is the most recent one. When there is
        /// none, the section fields keep their existing values but wall thickness entries are still
        /// added.
        /// </summary>
        private void FillIronCertificationForm(VALBETORIronCertificationModel valbetorTestFormDoNotUseModel,
            List<IForm> assetForms, AssetAttribute[] assetAttributes)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle.Trim().ToLower() == "iron certification");

            if (form != null)
            {
                // Each value is looked up by field tag, and a tag with no matching field gives an
                // empty string. The Technician and Comments tags feed several sections with the
                // same value.
                valbetorTestFormDoNotUseModel.VisualInspectionSection.VisualInspectionOfEndConnections =
                    GetFormFieldByIntegrationLink(form, "VisualInspectionConnections");
                valbetorTestFormDoNotUseModel.VisualInspectionSection.VisualInspectionOfInternalSurfaces =
                    GetFormFieldByIntegrationLink(form, "VisualInspectionInternalSurfaces");
                valbetorTestFormDoNotUseModel.VisualInspectionSection.Comments = GetFormFieldByIntegrationLink(form, "Comments");
                valbetorTestFormDoNotUseModel.VisualInspectionSection.VisualInspectionResult =
                    GetFormFieldByIntegrationLink(form, "VisualInspectionResult");
                valbetorTestFormDoNotUseModel.VisualInspectionSection.Technician = GetFormFieldByIntegrationLink(form, "Technician");

                valbetorTestFormDoNotUseModel.MagneticParticleInspection.InspectionMethod =
                    GetFormFieldByIntegrationLink(form, "InspectionMethod");
                valbetorTestFormDoNotUseModel.MagneticParticleInspection.EndConnections =
                    GetFormFieldByIntegrationLink(form, "EndConnections");
                valbetorTestFormDoNotUseModel.MagneticParticleInspection.GaugeCalDate =
                    GetFormFieldByIntegrationLink(form, "Comments");
                valbetorTestFormDoNotUseModel.MagneticParticleInspection.SwivelRace =
                    GetFormFieldByIntegrationLink(form, "SwivelRace");
                valbetorTestFormDoNotUseModel.MagneticParticleInspection.UnionThreads =
                    GetFormFieldByIntegrationLink(form, "UnionThreads");
                valbetorTestFormDoNotUseModel.MagneticParticleInspection.WingNut = GetFormFieldByIntegrationLink(form, "WingNut");
                valbetorTestFormDoNotUseModel.MagneticParticleInspection.Technician =
                    GetFormFieldByIntegrationLink(form, "Technician");
                valbetorTestFormDoNotUseModel.MagneticParticleInspection.MPIInspectionResult =
                    GetFormFieldByIntegrationLink(form, "MPIInspectionResult");

                // The tag matching trims and lowercases both sides, but inner spaces must still
                // match. Calibration Block only matches a tag with that space.
                valbetorTestFormDoNotUseModel.UltrasonicWallThicknessTesting.CalibrationBlock =
                    GetFormFieldByIntegrationLink(form, "Calibration Block");
                valbetorTestFormDoNotUseModel.UltrasonicWallThicknessTesting.TransducerModel =
                    GetFormFieldByIntegrationLink(form, "Transducer Model");
                valbetorTestFormDoNotUseModel.UltrasonicWallThicknessTesting.TransducerCalibrationDate =
                    GetFormFieldByIntegrationLink(form, "UT CAL Date");
                valbetorTestFormDoNotUseModel.UltrasonicWallThicknessTesting.UTInspectionResult =
                    GetFormFieldByIntegrationLink(form, "UT Inspection Result");

                valbetorTestFormDoNotUseModel.Gauging.GaugeKitSN = GetFormFieldByIntegrationLink(form, "GaugeKitSN");
                valbetorTestFormDoNotUseModel.Gauging.CalibrationDate = GetFormFieldByIntegrationLink(form, "CalibrationDate");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo1 = GetFormFieldByIntegrationLink(form, "Gauge 1");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo2 = GetFormFieldByIntegrationLink(form, "Gauge 2");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo3 = GetFormFieldByIntegrationLink(form, "Gauge 3");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo4 = GetFormFieldByIntegrationLink(form, "Gauge 4");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo5 = GetFormFieldByIntegrationLink(form, "Gauge 5");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo6 = GetFormFieldByIntegrationLink(form, "Gauge 6");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo7 = GetFormFieldByIntegrationLink(form, "Gauge 7");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo8 = GetFormFieldByIntegrationLink(form, "Gauge 8");
                valbetorTestFormDoNotUseModel.Gauging.GaugeNo9 = GetFormFieldByIntegrationLink(form, "Gauge 9");
                valbetorTestFormDoNotUseModel.Gauging.Technician = GetFormFieldByIntegrationLink(form, "Technician");
                valbetorTestFormDoNotUseModel.Gauging.Comments = GetFormFieldByIntegrationLink(form, "Comments");
                valbetorTestFormDoNotUseModel.Gauging.GaugingInspectionResult =
                    GetFormFieldByIntegrationLink(form, "GaugingInspectionResult");
            }

            // These are eighteen codes, A through R. One WallThicknessValueModel is added for each
            // code whether or not the form exists, so the table always has eighteen rows.
            var wallThicknessCodeList = new[]
            {
                "Actual A", "Actual B", "Actual C", "Actual D", "Actual E", "Actual F", "Actual G", "Actual H", "Actual I",
                "Actual J", "Actual K", "Actual L", "Actual M", "Actual N", "Actual O", "Actual P", "Actual Q", "Actual R"
            };

            var wallThicknessValues = new List<WallThicknessValueModel>();
            foreach (var item in wallThicknessCodeList)
            {
                // form may be null here. The helper then returns an entry with only Code set.
                var wallThicknessValue = GetwallThicknessValueByIntegrationLink(form, item,
                    assetAttributes);
                wallThicknessValues.Add(wallThicknessValue);
            }

            valbetorTestFormDoNotUseModel.UltrasonicWallThicknessTesting.WallThicknessValues = wallThicknessValues.ToArray();
        }

        /// <summary>
        /// Fills the pressure test section from the newest Pressure Test form in the group and,
        /// when a labelled chart image is found, sets its URL.
        /// </summary>
        private async Task FillPressureTestForm(VALBETORPressureTestModel pressureTestForm, List<IForm> assetForms,
            string sasToken)
        {
            // The lookup is synchronous, and Task.FromResult only wraps its result so that it can
            // be awaited.
            var form = await Task.FromResult(assetForms.FirstOrDefault(n =>
                n.ReportTitle.Trim().ToLower() == "pressure test"));

            if (form != null)
            {
                // Reflection finds the enum field whose name equals the status value and takes its
                // first custom attribute. The cast below uses that attribute's EnumMemberAttribute
                // Value as the result text, so the status member's first attribute must be an
                // EnumMemberAttribute.
                var result = form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString())
                    ?.GetCustomAttributes(false).First();
                pressureTestForm.Result = ((System.Runtime.Serialization.EnumMemberAttribute)result).Value;
                pressureTestForm.RequiredTestPressure = this.GetFormFieldByIntegrationLink(form, "TARGETLOAD");
                pressureTestForm.TimeAtTargetPressure =
                    this.GetFormFieldByIntegrationLink(form, "TARGETLOADHOLDTIME");
                pressureTestForm.PeakLoad = this.GetFormFieldByIntegrationLink(form, "PEAKLOAD");
                // The test date uses the date-only format and is empty when the form has no
                // completed date.
                pressureTestForm.TestDate = form.CompletedDate?.ToString(dateFormat) ?? string.Empty;
                pressureTestForm.GaugeManufacturer =
                    this.GetFormFieldByIntegrationLink(form, "Gauge Manufacturer");
                pressureTestForm.GaugeModel = this.GetFormFieldByIntegrationLink(form, "Gauge Model");
                pressureTestForm.GaugeCalDate = this.GetFormFieldByIntegrationLink(form, "Gauge Cal Date");


                // The attachment label is searched only when the form has an attachment list, so
                // TestChart stays unset otherwise.
                if (form.Attachments != null)
                {
                    // The search spans all tenants and keeps labels that are either global (null
                    // TenantId) or owned by the form's tenant, named test chart in any case with
                    // surrounding spaces ignored. The first match is taken.
                    var attachmentLabel =
                        (await _attachmentLabelDomainService.Search(Tenant.Any,
                            x => (x.TenantId == null ||
                                  x.TenantId == ((Form)(object)form).TenantId) &&
                                 x.Name.ToLower().Trim() == "test chart")).ToArray().FirstOrDefault();
                    // With no matching label, TestChart is not assigned at all.
                    if (attachmentLabel is not null)
                    {
                        Attachment attachment = null;
                        try
                        {
                            // Picks the attachment with the latest EffectiveDate that carries the
                            // test chart label and ends in .jpg (any case), skipping names
                            // containing enhanced. Attachments without a date or name are
                            // excluded.
                            attachment = form.Attachments
                                .Where(n => n != null
                                            && n.EffectiveDate.HasValue
                                            && n.Name != null
                                            && n.Name.ToLowerInvariant().EndsWith(".jpg")
                                            && !n.Name.ToLowerInvariant().Contains("enhanced")
                                            && n.AttachmentLabelId == attachmentLabel.Id)
                                .OrderByDescending(n => n.EffectiveDate.Value).FirstOrDefault();
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        // The fallback ignores label and date and takes the first attachment whose
                        // name contains the form's Order in any case. Its .jpg suffix check is
                        // case-sensitive, unlike the primary filter.
                        if (attachment is null && form.Order != null)
                        {
                            attachment = form.Attachments
                                .FirstOrDefault(n => n != null
                                                     && n.Name != null
                                                     && n.Name.ToLowerInvariant().Contains(form.Order.ToLowerInvariant())
                                                     && n.Name.EndsWith(".jpg"));
                        }

                        // An attachment with no InternalName, or no attachment at all, gives an
                        // empty string rather than a URL.
                        pressureTestForm.TestChart = attachment is not null
                            ? attachment.InternalName != null
                                ? SafetyReportUtils.GetImageURL(
                                    _applicationOptions.FileRepositoryBaseUrl,
                                    ((Form)form).TenantId, attachment.InternalName, sasToken)
                                : string.Empty
                            : string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Searches fields across all sections for the first tag equal to integrationLink after
        /// trimming and lowercasing both, so a tag of  Gauge 1  matches Gauge 1. DateTime values
        /// are formatted with dateFormat, and other values are converted with ToString and passed
        /// through RemoveEscape. No sections, no match or a null value gives an empty string.
        /// </summary>
        private string GetFormFieldByIntegrationLink(IForm form, string integrationLink)
        {
            if (form.FormSections == null) return string.Empty;
            var formFields = form.FormSections.SelectMany(n => n.FormFields);
            var field = formFields.FirstOrDefault(n =>
                n.Tags != null && n.Tags.Any(x => !string.IsNullOrEmpty(x) && x.Trim().ToLower() == integrationLink.Trim().ToLower())
                );

            if (field != null && field.Value != null)
            {
                if (field.Value.GetType() == typeof(System.DateTime))
                    return Convert.ToDateTime(field.Value).ToString(dateFormat);

                return SafetyReportUtils.RemoveEscape(field.Value.ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// Matching here is stricter than in GetFormFieldByIntegrationLink. The field must be of
        /// Number type and have an AttributeId, and a tag must equal the code exactly, with no trim
        /// and no case folding.
        /// </summary>
        private WallThicknessValueModel GetwallThicknessValueByIntegrationLink(IForm form, string integrationLink,
            AssetAttribute[] assetAttributes)
        {
            WallThicknessValueModel wallThicknessValueModel = new WallThicknessValueModel { Code = integrationLink };
            if (form != null)
            {
                var field =
                    form.FormSections
                        .SelectMany(n => n.FormFields)
                        .FirstOrDefault(n => n.Type == FormFieldType.Number
                                             && !string.IsNullOrEmpty(n.AttributeId)
                                             && n.Tags.Any(x => x == integrationLink));

                if (field != null)
                {
                    // Actual holds the raw field value, unformatted.
                    wallThicknessValueModel.Actual = field.Value;

                    // Min comes from the asset's own attribute whose Id equals the field's
                    // AttributeId. It stays null when the asset has no attributes or none match.
                    var attribute = assetAttributes?.FirstOrDefault(n => n.Id == field.AttributeId);
                    wallThicknessValueModel.Min = attribute != null
                        ? attribute.MinValue
                        : null;
                }
            }

            return wallThicknessValueModel;
        }
    }
}
