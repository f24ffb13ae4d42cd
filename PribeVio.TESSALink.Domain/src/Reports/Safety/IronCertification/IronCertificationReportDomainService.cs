/*
 * Builds an iron certification report for one tenant. Generate picks the forms from one of four
 * sources, loads the assets those forms point at along with the attribute definitions those assets
 * use, and resolves a header image and the date formats. ConvertToReportData then groups the forms
 * by order and asset. It hands each group to the Fill helpers, which copy tagged field values of
 * the newest form of each inspection title into the report model. The date-format fields are
 * instance state: Generate sets them before ConvertToReportData runs, and the helpers read them
 * when they format dates.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.IronCertification;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.Safety.IronCertification
{
    /// <summary>
    /// Report, UnitOfWork and TemplateFileName are not declared here, so they come from the
    /// ReportDomainService base, which also receives the file service and current user.
    /// </summary>
    public class IronCertificationReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IIronCertificationReportDomainService
    {
        /// <summary>
        /// The order of this array sets the order of the inspection types within each asset and
        /// order group. The same titles also restrict the search path.
        /// </summary>
        private readonly string[] reportTitles = { "Visual Inspection", "Wall Thickness Inspection", "Assembly / Disassembly", "Magnetic Particle Inspection", "Pressure Test", "Final Inspection" };
        /// <summary>
        /// The options are read once in the constructor. Their FileRepositoryBaseUrl is the base of
        /// every image URL this class builds: header logo, asset image, signature and test chart.
        /// </summary>
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        private int TimeZoneOffset;

        /// <summary>
        /// Data source name
        /// </summary>
        private const string dataSourceName = "IronCertificationReport";

        /// <summary>
        /// These are only starting values. Generate overwrites both from the user's preferences
        /// before any date is formatted, and the values from one Generate call stay on the instance
        /// until the next call sets them again.
        /// </summary>
        private string dateFormat = "MM/dd/yyyy";
        private string dateTimeFormat = "MM/dd/yyyy hh:mm:ss";

        /// <summary>
        /// Each domain service argument is checked for null and reported by its parameter name in a
        /// TESSALinkException. applicationContext and currentUser are not checked here, and
        /// ApplicationOptions.Value is read at construction rather than per report.
        /// </summary>
        public IronCertificationReportDomainService(IApplicationContext applicationContext, IReport report, IAttributeDomainService attributeDomainService,
                                                    IAssetDomainService assetDomainService, IThemeDomainService themeDomainService,
                                                    IFormDomainService formDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService,
                                                    IFileDomainService fileDomainService, IAttachmentLabelDomainService attachmentLabelDomainService, ICurrentUser currentUser,
                                                    IUserPreferencesDomainService userPreferencesDomainService)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Report.Generate loads this template file at the end of Generate, so the data source
            // built there must match the fields the template expects.
            TemplateFileName = "IronCertificationReport.docx";
            _attributeDomainService = attributeDomainService ?? throw new TESSALinkException(nameof(attributeDomainService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
            _attachmentLabelDomainService = attachmentLabelDomainService ?? throw new TESSALinkException(nameof(attachmentLabelDomainService));
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
        }

        /// <summary>
        /// Returns the rendered document as bytes. The steps are: choose forms, drop those with no
        /// order, load their assets and attribute definitions, pick the header logo, set the date
        /// formats, build the model, wrap it under dataSourceName, and render it in the requested
        /// output format. Later steps depend on the earlier ones, because the model building reads
        /// the date formats set just before it.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Empty arrays rather than nulls, so that when no form references an asset,
            // ConvertToReportData still receives arrays it can query and simply produces an empty
            // asset list.
            IAsset[] assets = new IAsset[0];
            IForm[] forms = new IForm[0];
            IAttribute[] attributes = new IAttribute[0];
            TimeZoneOffset = inputParameter.TimeZoneOffset;

            // Stays null when no report template matches, and the model then carries a null
            // HeaderImage.
            string? headerImage = null;

            // Form sources are tried in order of precedence: forms passed in directly, then form
            // ids, then asset ids, and a search only when none of these is given.
            if (inputParameter.Forms.IsNotNullOrEmpty())
            {
                // Forms supplied by the caller are used as given, with no title restriction and no
                // size limit; only the later order and asset checks apply to them.
                forms = inputParameter.Forms;
            }
            else if (inputParameter.Ids.IsNotNullOrEmpty())
            {
                // Unlike the search path, neither id lookup here nor the asset-id lookup below
                // restricts the inspection titles. Forms with other titles still form groups, but
                // no Fill helper reads them.
                forms = await _formDomainService.GetByIds(tenantId, inputParameter.Ids);
            }
            else if (inputParameter.AssetIds.IsNotNullOrEmpty())
            {
                forms = await _formDomainService.GetByAssetIds(tenantId, inputParameter.AssetIds, true);
            }
            else
            {
                // The shared safety-report criteria are built from the input parameters first, and
                // the title restriction from reportTitles is then added to them.
                var searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
                searchCriteria.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
                int defaultPageSizeLimit = 5000;
                // Only the first page is fetched. Together with the oversized page below, a single
                // request decides both the result and whether the limit was exceeded.
                searchCriteria.PageNumber = 1;
                // Requesting one row past the limit is how an overflow is detected: a result of
                // exactly 5000 is accepted, while 5001 rows prove the search held more than the
                // report allows.
                searchCriteria.PageSize = defaultPageSizeLimit + 1;

                // SearchAssetCurrentState is passed through from the input unchanged.
                forms = await _formDomainService.Search(tenantId, searchCriteria, true, inputParameter.SearchAssetCurrentState);
                if (forms.Length > defaultPageSizeLimit)
                {
                    // With a limit of 5000 and a page of 5001, only a full page reaches this
                    // throw. Nothing is rendered in that case.
                    throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
                }
            }

            // Forms without an order are dropped before grouping, so a form with a blank order
            // never reaches the report, whatever path supplied it.
            forms = forms.Where(n => !string.IsNullOrEmpty(n.Order)).ToArray();
            // Collects each referenced asset once. For example, forms on assets A, A and B give
            // [A, B], and forms with no asset or a blank asset id add nothing.
            var assetIds = forms.Where(n => n.Asset != null && !string.IsNullOrEmpty(n.Asset.Id)).Select(n => n.Asset.Id).Distinct().ToList();
            if (assetIds.Count > 0)
            {
                // Only assets whose ids were collected above are loaded, so the later
                // FirstOrDefault lookup by id works against this set.
                assets = await _assetDomainService.GetByIds(tenantId, assetIds.ToArray(), true, false, false);
                var attributeIds = new List<string>();
                // Attribute definitions are collected across all assets, so that names such as
                // "Group ID" can be resolved to ids per asset later.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n => attributeIds.AddRange(n.Attributes.Select(x => x.Id)));
                // Distinct removes repeats before the lookup. For example, two assets that both
                // carry attribute X request X once.
                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            // One token is generated per report run and reused in every image URL built for this
            // report.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            // The tenant's current theme supplies the report templates that are searched for the
            // header logo.
            var theme = await _themeDomainService.GetCurrent(tenantId);
            // An explicit template id takes priority over the tenant's default template. If
            // neither matches, no header image is set.
            var reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            if (reportTemplate != null)
                headerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken);

            // The user preference is loaded once per run and drives both formats below.
            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            // Both formats are resolved from the same user preference, and they replace the field
            // defaults for this run. The dates below are formatted with these values.
            dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
            dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            // headerImage and sasToken are passed down so that asset images, signatures and test
            // charts are built with the same token as the header.
            var reportData = await ConvertToReportData(tenantId, assets, forms, attributes, headerImage, sasToken);
            // The data source is registered under dataSourceName together with the input
            // parameters and the built model.
            var reportSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);
            // The template file, the requested output format and the single data source are handed
            // to the report engine, whose bytes are returned unchanged.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { reportSource });
        }

        /// <summary>
        /// Narrows forms step by step, each filter working on the result of the previous one. A
        /// null or empty parameter leaves the list as it is, so with no parameters set only the
        /// title filter applies. For example, Order " ab12 " with OrderExact false keeps a form
        /// whose order is "XAB123", because "ab12" is contained in "xab123". With OrderExact true
        /// it is dropped, since the comparison is then exact.
        /// </summary>
        private IForm[] ApplyFormFilters(IForm[] forms, ISafetyReportInputParameters inputParameter)
        {
            // This list leaves out "Final Inspection", unlike the class-level reportTitles.
            var reportTitles = new string[] { "Assembly / Disassembly", "Magnetic Particle Inspection", "Pressure Test", "Visual Inspection", "Wall Thickness Inspection" };
            // Titles are compared exactly and case-sensitively, so "pressure test" would not match
            // "Pressure Test".
            forms = forms.Where(n => reportTitles.Any(x => x == n.ReportTitle)).ToArray();

            if (!string.IsNullOrEmpty(inputParameter.PerformedBy))
            {
                // PerformedBy must match exactly, including case and surrounding spaces.
                forms = forms.Where(n => n.PerformedBy == inputParameter.PerformedBy).ToArray();
            }

            if (inputParameter.FormTemplate != null)
            {
                // Templates and types are compared by id only, so other properties of the passed
                // objects play no part.
                forms = forms.Where(n => n.FormTemplateId == inputParameter.FormTemplate.Id).ToArray();
            }

            if (inputParameter.FormType != null)
            {
                forms = forms.Where(n => n.FormTypeId == inputParameter.FormType.Id).ToArray();
            }

            if (inputParameter.Status != null)
            {
                // Status is compared with ==, so only forms whose status equals the requested
                // value remain.
                forms = forms.Where(n => n.Status == inputParameter.Status).ToArray();
            }

            if (!string.IsNullOrEmpty(inputParameter.Order))
            {
                if (inputParameter.OrderExact)
                {
                    forms = forms.Where(n => n.Order == inputParameter.Order).ToArray();
                }
                else
                {
                    // Partial matching trims and lower-cases both sides, and forms without an
                    // order are excluded first to avoid a null dereference.
                    forms = forms.Where(n => !string.IsNullOrEmpty(n.Order)).Where(n => n.Order.Trim().ToLower().Contains(inputParameter.Order.Trim().ToLower())).ToArray();
                }
            }

            if (!string.IsNullOrEmpty(inputParameter.CustPO))
            {
                if (inputParameter.CustPOExact)
                {
                    // The exact customer PO match is neither trimmed nor case-folded, unlike the
                    // partial branch below.
                    forms = forms.Where(n => n.CustPO == inputParameter.CustPO).ToArray();
                }
                else
                {
                    // This follows the same partial-match rule as the order filter above, applied
                    // to the customer PO.
                    forms = forms.Where(n => !string.IsNullOrEmpty(n.CustPO)).Where(n => n.CustPO.Trim().ToLower().Contains(inputParameter.CustPO.Trim().ToLower())).ToArray();
                }
            }

            return forms;
        }

        /// <summary>
        /// Turns the forms into the report model: one asset entry per distinct pair of trimmed
        /// order and asset id whose asset was loaded. Page-number options come from tenant
        /// preferences. Each entry gets asset details, the Group ID attribute, a final inspector,
        /// and the six inspection sections. Entries keep the order in which their groups first
        /// appear after sorting.
        /// </summary>
        private async Task<IronCertificationReportModel> ConvertToReportData(string tenantId, IAsset[] assets, IForm[] forms, IAttribute[] attributes, string? headerImage, string sasToken)
        {
            // The tenant preferences only control page numbering on the rendered report.
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            var reportData = new IronCertificationReportModel()
            {
                HeaderImage = headerImage,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            // Collects the entries in group order. For example, forms for order "100" and " 100 "
            // on asset A share one group because both orders trim to "100". A title missing from
            // reportTitles gets index -1 and sorts before all known titles.
            var assetList = new List<IronCertificationReportAssetModel>();
            // Forms are sorted by trimmed order, then by their position in reportTitles, then by
            // completion date, and grouped by trimmed order plus asset id. An asset that appears
            // on two orders yields two report entries. A form whose Asset is null is skipped,
            // since it has no asset to report against.
            var assetFormGroupList = forms.Where(x => x.Asset != null).OrderBy(x => x.Order?.Trim())
                                          .ThenBy(c => reportTitles.ToList().IndexOf(c.ReportTitle))
                                          .ThenBy(c => c.CompletedDate)
                                          .GroupBy(x => new { Order = x.Order?.Trim(), AssetId = x.Asset.Id })
                                          .Select(x => new { Id = x.Key.AssetId, Forms = x.OrderByDescending(a => a.CompletedDate), Order = x.Key.Order });

            // GroupBy keeps the order in which groups first appear, so entries follow the trimmed
            // order first. Within one order, the asset that comes first is the one whose form has
            // the lowest title index and then the earliest date. Inside each group the forms are
            // re-sorted newest first.
            foreach (var assetFormList in assetFormGroupList)
            {
                // A grouped asset id that GetByIds did not return leaves asset null, and that
                // group is skipped.
                var asset = (Asset)assets.FirstOrDefault(c => c.Id.Equals(assetFormList.Id));
                // The list is materialised once, because the Fill helpers and FinalInspector each
                // enumerate it again.
                var assetForms = assetFormList.Forms.ToList();
                var assetFormOrder = assetFormList.Order;

                if (asset != null && assetForms.Any())
                {
                    // Asset details are copied as they stand; a missing owner, location or
                    // manufacturer becomes null rather than an empty string.
                    var reportAsset = new IronCertificationReportAssetModel()
                    {
                        Owner = asset.Owner?.Name,
                        Order = assetFormOrder,
                        District = asset.Location?.Name,
                        AssetNumber = asset.Number,
                        SerialNumber = asset.SerialNumber,
                        PartNumber = asset.PartNumber,
                        Manufacturer = asset.Manufacturer?.Name,
                        GroupID = GetAttribyteByName(asset.Attributes, attributes, "Group ID"),
                        Description = asset.Description,
                        FinalInspector = assetForms.Any() ? assetForms.OrderBy(n => n.CompletedDate).Last()?.PerformedBy : string.Empty,
                        Image = asset.Image != null && asset.Image.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, asset.TenantId, asset.Image.InternalName, sasToken) : string.Empty
                    };

                    // Each helper takes the first form of its title from assetForms, which is
                    // newest-completed first, so the latest inspection of each kind is reported.
                    // When a title is missing, that section's fields are not set, except the wall
                    // thickness table, which is always filled.
                    FillVisualInspectionForm(reportAsset.VisualInspectionForm, assetForms);
                    FillWallThicknessInspectionForm(reportAsset.WallThicknessInspectionForm, assetForms, asset.Attributes);
                    FillAssemblyDisassemblyForm(reportAsset.AssemblyDisassemblyForm, assetForms);
                    FillMagneticParticleInspectionForm(reportAsset.MagneticParticleInspectionForm, assetForms);

                    // The pressure test is the only awaited step, because finding its chart needs
                    // an attachment label search.
                    await FillPressureTestForm(reportAsset.PressureTestForm, assetForms, asset.Attributes, attributes, sasToken);
                    FillFinalInspectionForm(reportAsset.FinalInspectionForm, assetForms, sasToken);
                    assetList.Add(reportAsset);
                }
            }
            reportData.AssetList = assetList.ToArray();
            return reportData;
        }

        /// <summary>
        /// Copies the newest Assembly / Disassembly form: its status text, the Comments and No Go
        /// Gauge Info tagged fields, the performer and the completion date. The section is left as
        /// it is when no such form exists.
        /// </summary>
        private void FillAssemblyDisassemblyForm(AssemblyDisassemblyModel assemblyDisassemblyForm, List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle == "Assembly / Disassembly");
            if (form != null)
            {
                // This reads the EnumMember attribute of the status value as display text. It
                // relies on the attribute being the first custom attribute on that enum field. A
                // status with no attribute ends in a null reference on .Value, and a field with no
                // attributes at all throws from First().
                var result = (form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString())?.GetCustomAttributes(false).First() as System.Runtime.Serialization.EnumMemberAttribute).Value;

                // ReportName takes the form's own name here, whereas the final inspection section
                // uses the report title.
                assemblyDisassemblyForm.ReportName = form.Name;
                assemblyDisassemblyForm.Result = result;
                assemblyDisassemblyForm.Comments = GetFormFieldByIntegrationLink(form, "Comments");
                assemblyDisassemblyForm.NoGoGaugeInfo = GetFormFieldByIntegrationLink(form, "No Go Gauge Info");
                assemblyDisassemblyForm.InspectedBy = form.PerformedBy;
                // The completion date uses the date-time format set in Generate and is empty when
                // the form was never completed.
                assemblyDisassemblyForm.TestDate = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateTimeFormat) : string.Empty;
            }
        }

        /// <summary>
        /// Copies the newest Final Inspection form, plus a signature image URL when a field tagged
        /// "signature" holds a signature with an internal name.
        /// </summary>
        private void FillFinalInspectionForm(FinalInspectionFormModel finalInspectionForm, List<IForm> assetForms, string sasToken)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle == "Final Inspection");
            if (form != null)
            {
                // The same status-to-text reflection as the other sections, with the same
                // dependence on the enum field's first custom attribute.
                var result = (form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString())?.GetCustomAttributes(false).First() as System.Runtime.Serialization.EnumMemberAttribute).Value;

                // Unlike the other sections, this one shows the form's ReportTitle, so it reads
                // "Final Inspection" whatever the form is named.
                finalInspectionForm.ReportName = form.ReportTitle;
                finalInspectionForm.Result = result;
                finalInspectionForm.PerformedBy = form.PerformedBy;
                finalInspectionForm.CompletedDate = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateTimeFormat) : string.Empty;

                // The signature comes from the first field tagged "signature", compared
                // case-insensitively but untrimmed.
                var formField = form.FormSections.SelectMany(n => n.FormFields).FirstOrDefault(n => n.Tags != null && n.Tags.Any(x => x.ToLowerInvariant() == "signature"));
                // When no tagged field, signature or internal name is found, Signature is left
                // unset rather than set to an empty string.
                if (formField != null && formField.Signature != null && !string.IsNullOrEmpty(formField.Signature.InternalName))
                {
                    // The form's tenant id, reached through the concrete Form type, is used for
                    // the image path.
                    finalInspectionForm.Signature = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, ((Form)form).TenantId, formField.Signature.InternalName, sasToken);
                }
            }
        }

        /// <summary>
        /// Copies the newest Magnetic Particle Inspection form: its status text, performer and
        /// completion date, plus gauge and black light fields read by tag through
        /// GetFormFieldByIntegrationLink.
        /// </summary>
        private void FillMagneticParticleInspectionForm(MagneticParticleInspectionModel magneticParticleInspectionForm, List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle == "Magnetic Particle Inspection");
            if (form != null)
            {
                var result = (form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString())?.GetCustomAttributes(false).First() as System.Runtime.Serialization.EnumMemberAttribute).Value;

                magneticParticleInspectionForm.ReportName = form.Name;
                magneticParticleInspectionForm.Result = result;
                magneticParticleInspectionForm.Comments = GetFormFieldByIntegrationLink(form, "Comments");
                magneticParticleInspectionForm.MagPartGauge = GetFormFieldByIntegrationLink(form, "Mag Part Gauge");
                // A tagged field stored as a DateTime is formatted with the user's date or
                // date-time format. Otherwise its value is rendered as text.
                magneticParticleInspectionForm.GaugeCalDate = GetFormFieldByIntegrationLink(form, "Gauge Cal Date");
                magneticParticleInspectionForm.InspectedBy = form.PerformedBy;
                magneticParticleInspectionForm.TestDate = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateTimeFormat) : string.Empty;
                magneticParticleInspectionForm.BlackLightManufacturer = GetFormFieldByIntegrationLink(form, "Black Light Manufacturer");
                magneticParticleInspectionForm.BlackLightModel = GetFormFieldByIntegrationLink(form, "Black Light Model");
                magneticParticleInspectionForm.BlackLightCalDate = GetFormFieldByIntegrationLink(form, "Black Light Cal Date");
                magneticParticleInspectionForm.AnnualGaugeCalDate = GetFormFieldByIntegrationLink(form, "Annual Gauge Cal Date");
            }
        }

        /// <summary>
        /// Fills the pressure test section from the newest Pressure Test form. Rated working
        /// pressure comes from the asset attribute, not from the form. The test chart is the newest
        /// dated labelled .jpg, or failing that a .jpg named after the order. When the form has no
        /// attachments or no "test chart" label exists, TestChart is left unset.
        /// </summary>
        private async Task FillPressureTestForm(PressureTestModel pressureTestForm, List<IForm> assetForms, AssetAttribute[] assetAttributes, IAttribute[] attributes, string sasToken)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle == "Pressure Test");
            if (form != null)
            {
                var result = (form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString())?.GetCustomAttributes(false).First() as System.Runtime.Serialization.EnumMemberAttribute).Value;

                pressureTestForm.ReportName = form.Name;
                pressureTestForm.Result = result;
                pressureTestForm.Comments = GetFormFieldByIntegrationLink(form, "Comments");
                // The required test pressure is read from the field tagged TARGETLOAD, and the
                // time at target pressure from TARGETLOADHOLDTIME below.
                pressureTestForm.RequiredTestPressure = GetFormFieldByIntegrationLink(form, "TARGETLOAD");
                // This value belongs to the asset, so two orders for the same asset show the same
                // rated pressure.
                pressureTestForm.RatedWorkingPressure = GetAttribyteByName(assetAttributes, attributes, "Rated Working Pressure");
                pressureTestForm.TimeAtTargetPressure = GetFormFieldByIntegrationLink(form, "TARGETLOADHOLDTIME");
                pressureTestForm.TestDuration = GetFormFieldByIntegrationLink(form, "Test Duration");
                pressureTestForm.TestedBy = form.PerformedBy;
                pressureTestForm.ApprovedBy = GetFormFieldByIntegrationLink(form, "Approved By");
                pressureTestForm.TestDate = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateTimeFormat) : string.Empty;
                pressureTestForm.PressureGaugeNumber = GetFormFieldByIntegrationLink(form, "Pressure Gauge #");
                pressureTestForm.PeakLoad = GetFormFieldByIntegrationLink(form, "PEAKLOAD");
                pressureTestForm.GaugeManufacturer = GetFormFieldByIntegrationLink(form, "Gauge Manufacturer");
                pressureTestForm.GaugeModel = GetFormFieldByIntegrationLink(form, "Gauge Model");
                pressureTestForm.GaugeCalDate = GetFormFieldByIntegrationLink(form, "Gauge Cal Date");
                pressureTestForm.TransducerManufacturer = GetFormFieldByIntegrationLink(form, "Transducer Manufacturer");
                pressureTestForm.TransducerCalDate = GetFormFieldByIntegrationLink(form, "Transducer Cal Date");
                pressureTestForm.TransducerModel = GetFormFieldByIntegrationLink(form, "Transducer Model");

                // Without attachments the chart lookup is skipped entirely and TestChart keeps
                // whatever it held.
                if (form.Attachments != null)
                {
                    // The label lookup accepts both global labels, which have a null tenant, and
                    // labels owned by the form's tenant. Matching is by trimmed, lower-cased name,
                    // and the first hit wins.
                    var attachmentLabel = (await _attachmentLabelDomainService.Search(Tenant.Any, n => (n.TenantId == null || n.TenantId == ((Form)form).TenantId) && n.Name.ToLower().Trim() == "test chart")).FirstOrDefault();
                    if (attachmentLabel != null)
                    {
                        Attachment attachment = null;
                        try
                        {
                            // This prefers the newest dated .jpg carrying the "test chart" label,
                            // and skips any name containing "enhanced". Attachments without an
                            // EffectiveDate cannot be chosen here.
                            attachment = form.Attachments.Where(n => n != null && n.EffectiveDate.HasValue && n.Name != null && n.Name.ToLowerInvariant().EndsWith(".jpg") && !n.Name.ToLowerInvariant().Contains("enhanced") && n.AttachmentLabelId == attachmentLabel.Id)
                                                         .OrderByDescending(n => n.EffectiveDate.Value).FirstOrDefault();
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }

                        // As a fallback, any .jpg whose name contains the form's order number is
                        // used, with the label and date ignored. The extension check here is
                        // case-sensitive, unlike the one above.
                        if (attachment == null && form.Order != null)
                        {
                            // For example, order "WO-55" matches "chart_wo-55.jpg" through the
                            // lower-cased Contains check, but not "chart_wo-55.JPG", because the
                            // extension must be lower case.
                            attachment = form.Attachments.FirstOrDefault(n => n != null && n.Name != null && n.Name.ToLowerInvariant().Contains(form.Order.ToLowerInvariant()) && n.Name.EndsWith(".jpg"));
                        }

                        // The chart URL is built with the form's tenant id. It is an empty string
                        // when neither search found an attachment with an internal name.
                        pressureTestForm.TestChart = attachment != null && attachment.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, ((Form)form).TenantId, attachment.InternalName, sasToken) : string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the newest Visual Inspection form: its status text, the Comments and No Go Gauge
        /// Info tagged fields, the performer and the completion date.
        /// </summary>
        private void FillVisualInspectionForm(VisualInspectionFormModel visualInspectionForm, List<IForm> assetForms)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle == "Visual Inspection");
            if (form != null)
            {
                var result = (form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString())?.GetCustomAttributes(false).First() as System.Runtime.Serialization.EnumMemberAttribute).Value;

                visualInspectionForm.ReportName = form.Name;
                visualInspectionForm.Result = result;
                visualInspectionForm.Comments = GetFormFieldByIntegrationLink(form, "Comments");
                visualInspectionForm.NoGoGaugeInfo = GetFormFieldByIntegrationLink(form, "No Go Gauge Info");
                visualInspectionForm.InspectedBy = form.PerformedBy;
                visualInspectionForm.TestDate = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateTimeFormat) : string.Empty;
            }
        }

        /// <summary>
        /// Fills the wall thickness section. The header fields come from the newest Wall Thickness
        /// Inspection form when there is one, and the table of coded readings with their asset
        /// minimums is built in every case.
        /// </summary>
        private void FillWallThicknessInspectionForm(WallThicknessInspectionFormModel wallThicknessInspectionForm, List<IForm> assetForms, AssetAttribute[] assetAttributes)
        {
            var form = assetForms.FirstOrDefault(n => n.ReportTitle == "Wall Thickness Inspection");
            if (form != null)
            {
                var result = (form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString())?.GetCustomAttributes(false).First() as System.Runtime.Serialization.EnumMemberAttribute).Value;

                wallThicknessInspectionForm.ReportName = form.Name;
                wallThicknessInspectionForm.Result = result;
                wallThicknessInspectionForm.Comments = GetFormFieldByIntegrationLink(form, "Comments");
                wallThicknessInspectionForm.UtGauge = GetFormFieldByIntegrationLink(form, "UT Gauge");
                wallThicknessInspectionForm.UtCalDate = GetFormFieldByIntegrationLink(form, "UT Cal Date");
                wallThicknessInspectionForm.AnnualUtCalDate = GetFormFieldByIntegrationLink(form, "Annual UT Cal Date");
                wallThicknessInspectionForm.Caliper = GetFormFieldByIntegrationLink(form, "Caliper");
                wallThicknessInspectionForm.CaliperCalDate = GetFormFieldByIntegrationLink(form, "Caliper Cal Date");
                wallThicknessInspectionForm.InspectedBy = form.PerformedBy;
                wallThicknessInspectionForm.TestDate = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateTimeFormat) : string.Empty;
                wallThicknessInspectionForm.CalibrationBlock = GetFormFieldByIntegrationLink(form, "Calibration Block");
                wallThicknessInspectionForm.TransducerModel = GetFormFieldByIntegrationLink(form, "Transducer Model");
                wallThicknessInspectionForm.TransducerManufacturer = GetFormFieldByIntegrationLink(form, "Transducer Manufacturer");
                wallThicknessInspectionForm.TransducerCalDate = GetFormFieldByIntegrationLink(form, "Transducer Cal Date");
            }

            // The eighteen wall thickness codes, "Actual A" to "Actual R", are always emitted,
            // even when there is no wall thickness form. The template therefore receives a
            // fixed-length table whose Actual and Min are unset when data is missing.
            var wallThicknessValues = new List<WallThicknessValueModel>();
            // The order of this array is the row order of the table in the report.
            var wallThicknessIntegrationLinkList = new string[] { "Actual A", "Actual B", "Actual C", "Actual D", "Actual E", "Actual F", "Actual G", "Actual H", "Actual I", "Actual J", "Actual K", "Actual L", "Actual M", "Actual N", "Actual O", "Actual P", "Actual Q", "Actual R" };
            foreach (var integrationLink in wallThicknessIntegrationLinkList)
            {
                // form may be null here. The helper then returns a row that carries only its code.
                var wallThicknessValue = GetwallThicknessValueByIntegrationLink(form, integrationLink, assetAttributes);
                wallThicknessValues.Add(wallThicknessValue);
            }
            wallThicknessInspectionForm.WallThicknessValues = wallThicknessValues.ToArray();
        }

        /// <summary>
        /// Returns the asset's value for the named attribute as text. For example, "group id "
        /// matches a definition named "Group ID" after trimming and lower-casing, and that
        /// definition's id then selects the asset's entry. A matching entry with a null value
        /// yields null rather than empty, and a null assetAttributes array yields empty.
        /// </summary>
        private string GetAttribyteByName(AssetAttribute[] assetAttributes, IAttribute[] attributes, string attributeName)
        {
            // The attribute definition is looked up by trimmed, case-insensitive name. Empty is
            // returned when either the definition or the asset's value for it is absent.
            var attribute = (PribeVio.TESSALink.Model.Attributes.Attribute)attributes.FirstOrDefault(n => !string.IsNullOrEmpty(n.Name) && n.Name.Trim().ToLower() == attributeName.Trim().ToLower());
            if (attribute != null)
            {
                var assetAttribute = assetAttributes?.FirstOrDefault(n => n.Id == attribute.Id);
                if (assetAttribute != null)
                {
                    return assetAttribute.Value?.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a tagged field's value as display text. It is empty when the form has no
        /// sections, no field carries the tag, or the field's value is null.
        /// </summary>
        private string GetFormFieldByIntegrationLink(IForm form, string integrationLink)
        {
            if (form.FormSections == null)
                return string.Empty;

            // Integration links are matched against field tags, trimmed and case-insensitively.
            // The first matching field across all sections is used. A Date field is rendered with
            // the date-only format, while any other DateTime value gets the date-time format.
            FormField? formField = form.FormSections.SelectMany(n => n.FormFields).FirstOrDefault(n => n.Tags != null && n.Tags.Any(x => !string.IsNullOrEmpty(x) && x.Trim().ToLower() == integrationLink.Trim().ToLower()));
            if (formField != null && formField.Value != null)
            {
                // Only a value whose runtime type is exactly DateTime is formatted here. Any other
                // type, including a date held as a string, goes to the text branch below.
                if (formField.Value.GetType() == typeof(DateTime))
                {
                    if (formField.Type == PribeVio.TESSALink.Model.FormTemplates.FormFieldType.Date)
                    {
                        return ((DateTime)formField.Value).ToString(dateFormat);
                    }
                    else
                    {
                        return ((DateTime)formField.Value).ToString(dateTimeFormat);
                    }
                }
                else
                {
                    // Non-date values such as numbers are converted with ToString before being
                    // passed to SafetyReportUtils.RemoveEscape.
                    return SafetyReportUtils.RemoveEscape(formField.Value.ToString());
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one table row for a code. With a form, it finds the first Number field linked to
        /// an attribute whose tags contain the code exactly. With no form or no such field, the row
        /// keeps only its code.
        /// </summary>
        private WallThicknessValueModel GetwallThicknessValueByIntegrationLink(IForm form, string integrationLink, AssetAttribute[] assetAttributes)
        {
            var wallThicknessValue = new WallThicknessValueModel() { Code = integrationLink };
            if (form != null)
            {
                // Wall thickness readings match tags exactly and case-sensitively, unlike
                // GetFormFieldByIntegrationLink. Only Number fields linked to an attribute
                // qualify, and Min comes from that same attribute on the asset.
                var formField = form.FormSections.SelectMany(n => n.FormFields).FirstOrDefault(n => n.Type == PribeVio.TESSALink.Model.FormTemplates.FormFieldType.Number && !string.IsNullOrEmpty(n.AttributeId) && n.Tags != null && n.Tags.Any(x => x == integrationLink));
                if (formField != null)
                {
                    // Actual is the field's raw value, not a formatted string, so the template
                    // decides how it is displayed.
                    wallThicknessValue.Actual = formField.Value;
                    // The field's AttributeId selects the asset's attribute, and its MinValue
                    // becomes the row's minimum. The minimum is null when the asset lacks that
                    // attribute.
                    var assetAttribute = assetAttributes.FirstOrDefault(n => n.Id == formField.AttributeId);
                    wallThicknessValue.Min = assetAttribute != null ? assetAttribute.MinValue : null;
                }
            }
            return wallThicknessValue;
        }
    }
}
