/*
 * Builds the data model for the top-drive critical load path report and renders it through a Word
 * template. Generate reads the top-drive custom report's JSON options to narrow the form templates
 * searched, fetches completed forms up to a 5000-form cap, and passes them to ConvertToReportData.
 * That method groups top-drive forms by asset and turns each form's sections into section models
 * through FillTopDriveForm, using the "topDrive" report option for section names, images and
 * descriptions. Magnetic particle and wall thickness forms are converted by their own domain
 * services and attached to the same model. Forms join a part only when their trimmed title matches
 * one of three fixed titles, ignoring case.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.MagneticParticleInspection;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.WallThicknessSurvey;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.CustomReports;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TopDrive
{
    /// <summary>
    /// Contains business logic operations that are specific to Top Drive Reports.
    /// </summary>
    public class TopDriveReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ITopDriveReportDomainService
    {
        #region Private Members

        /// <summary>
        /// Report id passed to the report options service; the returned option supplies the
        /// per-section name, image and description used by FillTopDriveForm.
        /// </summary>
        private const string customReportCode = "topDrive";
        /// <summary>
        /// Name under which the finished model is handed to the report engine in Generate.
        /// </summary>
        private const string dataSourceName = "TopDriveReport";
        /// <summary>
        /// Compared with each form's trimmed ReportTitle, ignoring case, to pick the forms handed
        /// to the magnetic particle service.
        /// </summary>
        private const string magneticParticleReportTitle = "Magnetic Particle Inspection";
        /// <summary>
        /// Title that selects the forms grouped by asset into the top drive sections.
        /// </summary>
        private const string topDriveReportTitle = "CRITICAL LOAD PATH (CLP) INSPECTION - TOP DRIVE";
        /// <summary>
        /// Title that selects the forms handed to the wall thickness service.
        /// </summary>
        private const string wallThicknessReportTitle = "Wall Thickness Survey";
        /// <summary>
        /// Read once in the constructor; its FileRepositoryBaseUrl is the base for every section
        /// image URL.
        /// </summary>
        private readonly ApplicationOptions _applicationOptions;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IMagneticParticleInspectionReportDomainService _magneticParticleInspectionReportDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IWallThicknessSurveyReportDomainService _wallThicknessSurveyReportDomainService;
        /// <summary>
        /// Keywords tested with Contains against the upper-cased field name, so a partial match
        /// counts: a field named "Radius check" becomes "RADIUS CHECK", which contains "RADIUS",
        /// and is paired with the field after it.
        /// </summary>
        private readonly string[] customFieldNameList = new string[] { "DIMENSION \"A\"", "DIMENSION \"B\"", "RADIUS", "BORE ID", "TONG DAMAGE", "EYE", "DIAMETER" };

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of type TopDriveReportDomainService.
        /// </summary>
        public TopDriveReportDomainService(IApplicationContext applicationContext,
                                             IReport report,
                                             ICurrentUser currentUser,
                                             IFileDomainService fileDomainService,
                                             IFormDomainService formDomainService,
                                             IFormTemplateDomainService formTemplateDomainService,
                                             ICustomReportDomainService customReportDomainService,
                                             ITenantPreferencesDomainService tenantPreferencesDomainService,                                             
                                             IMagneticParticleInspectionReportDomainService magneticParticleInspectionReportDomainService,
                                             IWallThicknessSurveyReportDomainService wallThicknessSurveyReportDomainService,
                                             IReportOptionsDomainService reportOptionsDomainService)
            : base(applicationContext,
                   report,
                   fileDomainService,
                   currentUser)
        {
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            // Each injected service is required; a null one throws TESSALinkException carrying the
            // parameter name.
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException(nameof(customReportDomainService));
            _reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException(nameof(reportOptionsDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _wallThicknessSurveyReportDomainService = wallThicknessSurveyReportDomainService ?? throw new TESSALinkException(nameof(wallThicknessSurveyReportDomainService));
            _magneticParticleInspectionReportDomainService = magneticParticleInspectionReportDomainService ?? throw new TESSALinkException(nameof(magneticParticleInspectionReportDomainService));

        }

        #endregion Constructors

        #region Public Methods

        /// <summary> Converts forms data into a Critical Load Path Report model. </summary>
        /// <param name="tenantId"> The tenant identifier. </param>
        /// <param name="forms"> The forms. </param>        
        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {

            // Preferences are loaded before the empty-input check, so even a no-data report
            // carries the page-number settings.
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            CriticalLoadPathReportModel reportData = new CriticalLoadPathReportModel()
            {
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            // Null or empty input gives a model flagged NoDataFound instead of an exception.
            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // Generate image URI
            string sasToken = base.UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            // Holds one entry per distinct asset and is assigned to TopDrive only at the end.
            List<CriticalLoadPathReportModelForm> criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();

            //Get report option
            ReportOption reportOption = await _reportOptionsDomainService.GetByReportId(customReportCode);
            // Without a "topDrive" report option the model is returned with NoDataFound left unset
            // and no section, magnetic or wall thickness data.
            if (reportOption == null)
            {
                return reportData;
            }

            //Get top drive forms
            IEnumerable<IForm> topDriveForms = forms.Where(c => c.ReportTitle.Trim().Equals(topDriveReportTitle, StringComparison.InvariantCultureIgnoreCase));

            // topDriveForms is a deferred query, re-run here and in each loop below. This check
            // comes before the custom-report lookups, so input with no top-drive-titled form gets
            // NoDataFound even if magnetic or wall thickness forms are present.
            if (!topDriveForms.Any())
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // Both dependent custom reports are looked up by the code derived from their enum
            // member; the checks below throw unless the tenant has at least one of each.
            ICustomReport[] customReportMagnetic = await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.MagneticParticleInspetionReport));
            ICustomReport[] customReportThickness = await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.WallThicknessSurveyReport));

            // The combined case is tested first so that when both are missing the message names
            // both.
            if (customReportMagnetic.Length == 0 && customReportThickness.Length == 0)
            {
                throw new TESSALinkException("There are no Magnetic Particle Inspection and Wall Thickness Survey created for this tenant.");
            }
            else if (customReportMagnetic.Length == 0)
            {
                throw new TESSALinkException("There is no Magnetic Particle Inspetion created for this tenant.");
            }
            else if (customReportThickness.Length == 0)
            {
                throw new TESSALinkException("There is no Wall Thickness Survey created for this tenant.");
            }

            // Forms are merged per asset: forms F1 and F2 for asset A and F3 for asset B give two
            // entries, A holding F1's sections followed by F2's.
            foreach (string assetId in topDriveForms.Select(c => c.Asset.Id).Distinct())
            {

                CriticalLoadPathReportModelForm criticalLoadPathReportForm = new CriticalLoadPathReportModelForm();

                //Get forms
                foreach (IForm form in topDriveForms.Where(c => c.Asset.Id.Equals(assetId)))
                {
                    // Sections build up by concatenation in form order; on the first form the null
                    // property is replaced by an empty sequence.
                    criticalLoadPathReportForm.CriticalLoadPathSection = (criticalLoadPathReportForm.CriticalLoadPathSection ?? Enumerable.Empty<CriticalLoadPathReportModelSection>())
                        .Concat(FillTopDriveForm(form.FormSections, sasToken, _applicationOptions.FileRepositoryBaseUrl, reportOption)).ToArray();
                }

                //Get serial number
                criticalLoadPathReportForm.SerialNumber = forms
                    .Where(c => c.Asset.Id.Equals(assetId))
                    .Select(c => c.Asset)
                    .First()
                    .Number;

                // The serial number comes from the first form in the whole input that has this
                // asset id.
                criticalLoadPathFormList.Add(criticalLoadPathReportForm);
            }

            // Search magnetic forms
            IForm[] magneticFormList = forms.Where(c => c.ReportTitle.Trim().Equals(magneticParticleReportTitle, StringComparison.InvariantCultureIgnoreCase)).ToArray();
            // The service gets null as its third argument. Its form model is copied in, and
            // ShowMagneticParticle set, only when that model is not null.
            if (magneticFormList.Any())
            {
                var magneticParticleInspectionReportData = await _magneticParticleInspectionReportDomainService.ConvertToReportData(tenantId, magneticFormList, null);

                if (magneticParticleInspectionReportData.MagneticParticleInspectionReportModelForm != null)
                {
                    reportData.MagneticParticleInspectionReportModelForm = magneticParticleInspectionReportData.MagneticParticleInspectionReportModelForm;
                    reportData.ShowMagneticParticle = true;
                }
            }

            // Search wall thickness forms
            IForm[] wallThicknessFormList = forms.Where(c => c.ReportTitle.Trim().Equals(wallThicknessReportTitle, StringComparison.InvariantCultureIgnoreCase)).ToArray();
            if (wallThicknessFormList.Any())
            {
                // The wall thickness result also supplies the report-wide diagram, comments,
                // inspector and location, copied only when its form model is present.
                var wallThicknessSurveyReportData = await _wallThicknessSurveyReportDomainService.ConvertToReportData(tenantId, wallThicknessFormList, null);

                if (wallThicknessSurveyReportData.WallThicknessSurveyReportModelForm != null)
                {
                    reportData.WallThicknessSurveyReportModelForm = wallThicknessSurveyReportData.WallThicknessSurveyReportModelForm;
                    reportData.AttachDiagram = wallThicknessSurveyReportData.AttachDiagram;
                    reportData.Comments = wallThicknessSurveyReportData.Comments;
                    reportData.Inspector = wallThicknessSurveyReportData.Inspector;
                    reportData.Location = wallThicknessSurveyReportData.Location;
                    reportData.ShowWallThickness = true;
                }
            }

            // Assigned after the magnetic and wall thickness parts have been filled.
            reportData.TopDrive = criticalLoadPathFormList.ToArray();
            return reportData;
        }

        /// <summary> Fil top drive form. </summary>
        /// <param name="formSections"> The form sections.</param>
        /// <param name="sasToken"> The sas token.</param>
        /// <param name="fileRepositoryBaseUrl"> The file repository base URL.</param>
        /// <param name="reportOption"> The report option.</param>
        public CriticalLoadPathReportModelSection[] FillTopDriveForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            // Receives one model per section not excluded below, in form order, including empty
            // placeholders.
            List<CriticalLoadPathReportModelSection> criticalLoadPathSectionList = new List<CriticalLoadPathReportModelSection>();

            // Sections whose trimmed upper-cased name is in
            // CriticalLoadPathReportUtils.ExceptionList are dropped entirely and leave no
            // placeholder.
            foreach (FormSection section in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
            {
                // The option is matched by trimmed upper-cased name; if several options match, the
                // first one wins.
                Options options = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();

                if (options == null)
                {
                    // A section without a matching option still adds an empty model, so it appears
                    // with no name, measurements or image.
                    criticalLoadPathSectionList.Add(new CriticalLoadPathReportModelSection());
                    continue; 
                }

                List<CriticalLoadPathReportModelMeasurement> criticalLoadPathMeasurementList = new List<CriticalLoadPathReportModelMeasurement>();

                // An index loop instead of foreach, because the pairing step below advances i to
                // consume two fields at once.
                for (int i = 0; i < section.FormFields.Length; i++)
                {
                    FormField field = section.FormFields[i];
                    bool isPassFail = field.IsPassFail;
                    string value = field.Value?.ToString();
                    // Reformats the name with only its first letter capitalised, so "BORE ID"
                    // becomes "Bore id"; it needs a name of at least one character.
                    string fieldName = $"{char.ToUpper(field.Name[0])}{field.Name.ToLower().Substring(1)}";

                    // A field whose upper-cased name contains one of the dimension keywords is
                    // paired with the field that follows it: i is advanced so both are consumed as
                    // one measurement and the next field is skipped by the loop. A keyword field
                    // that is last in the section has no partner and is added as a plain
                    // measurement.
                    if (customFieldNameList.Any(fieldName.ToUpper().Contains) && i + 1 < section.FormFields.Length)
                    {
                        i++;
                        // Passes the raw field name, not the reformatted one, with the keyword
                        // field's value and the following field, which the utility turns into a
                        // single measurement.
                        criticalLoadPathMeasurementList.Add(TopDriveReportUtils.FillFieldNameTopDriveCustomFieldName(field.Name , field.Value?.ToString(), section.FormFields[i]));
                    }
                    else
                    {
                        // A null value is stored as an empty string so the template always
                        // receives text.
                        criticalLoadPathMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
                        {
                            FieldName = fieldName,
                            FieldValue = value ?? string.Empty,
                            IsPassFail = isPassFail
                        });
                    }
                }

                // Section-specific additions are appended after the field measurements and chosen
                // by the exact trimmed upper-cased section name; the names are distinct, so at
                // most one block applies per section.
                if (section.Name.Trim().ToUpper().Equals("TOP DRIVE ROTATING LINK ADAPTER INSPECTION"))
                {
                    TopDriveReportUtils.AddInfoTopDriveRotatingLink(criticalLoadPathMeasurementList);
                }

                if (section.Name.Trim().ToUpper().Equals("ELEVATOR LINK WEAR, VISUAL INSPECTION AND MPI"))
                {
                    TopDriveReportUtils.AddInfoTopDriveElevatorLinkWear(criticalLoadPathMeasurementList);
                }

                if (section.Name.Trim().ToUpper().Equals("SAVER SUB INSPECTION"))
                {
                    // Saver sub sections get the bore-id addition first and then the default
                    // measurement addition.
                    TopDriveReportUtils.AddInfoTopDriveBoreId(criticalLoadPathMeasurementList);
                    CriticalLoadPathReportUtils.AddInfoMeasurementDefault(criticalLoadPathMeasurementList);
                }

                // Upper and lower IBOP sections share the same wear addition.
                if (section.Name.Trim().ToUpper().Equals("UPPER IBOP INSPECTION") || section.Name.Trim().ToUpper().Equals("LOWER IBOP INSPECTION"))
                {
                    TopDriveReportUtils.AddInfoTopDriveWear(criticalLoadPathMeasurementList);
                }

                if (section.Name.Trim().ToUpper().Equals("TOP DRIVE MAIN SHAFT INSPECTION"))
                {
                    CriticalLoadPathReportUtils.AddInfoMeasurementDefault(criticalLoadPathMeasurementList);
                }

                if (section.Name.Trim().ToUpper().Equals("TOP DRIVE BAIL PINS INSPECTION"))
                {
                    TopDriveReportUtils.AddInfoTopBailPins(criticalLoadPathMeasurementList);
                }

                // The image URL uses the option's first tenant id, so the option needs at least
                // one.
                string tenantId = options.TenantIds.First();
                criticalLoadPathSectionList.Add(new CriticalLoadPathReportModelSection()
                {
                    SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(options.OptionName.ToLower()),
                    CriticalLoadPathMeasurement = criticalLoadPathMeasurementList.ToArray(),
                    ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, options.SectionImage, sasToken),
                    Description = options.Description
                });

            }
            return criticalLoadPathSectionList.ToArray();
        }

        #endregion Public Methods

        #region Overridden Methods

        /// <summary> Generate. </summary>
        /// <returns> A Task&lt;byte[]&gt; </returns>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // The template name is set on the base before the final Generate call uses it.
            TemplateFileName = "TopDriveReport.docx";

            //Get custom report customReportIdentifer
            ICustomReport[] customReportResult = await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.TopDriveReport));
            // Takes the first custom report with the top-drive code; First throws if the tenant
            // has none.
            ICustomReport customReport = customReportResult.First();
            // The custom report stores its options as JSON text, deserialised here to read
            // ReportTitles.
            var customReportOptions = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomReportOptions>(customReport.Options.ToString());

            // With titles present, the caller's FormTemplateIds are overwritten by the templates
            // whose reportTitle is in the trimmed list; with none, the caller's ids stay as
            // passed.
            if (customReportOptions.ReportTitles != null && customReportOptions.ReportTitles.Any())
            {
                // Trim report title
                string[] ReportsTitles = customReportOptions.ReportTitles.Select(c => c.Trim()).ToArray();

                SearchCriteria<FormTemplate> formTemplateCriteria = SearchCriteria<FormTemplate>.CreateNew();
                formTemplateCriteria.AddItem("reportTitle", SearchCriteriaOperation.In, ReportsTitles);
                IFormTemplate[] formTemplateResult = await _formTemplateDomainService.Search(tenantId, formTemplateCriteria, true);
                inputParameter.FormTemplateIds = formTemplateResult.Select(c => c.Id).ToArray();
            }

            int pageSizeLimit = 5000;
            var searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchCriteria.PageNumber = 1;
            // Asks for one more row than the limit, so more than 5000 matches shows up as 5001
            // results without a separate count query.
            searchCriteria.PageSize = pageSizeLimit + 1;

            var data = await _formDomainService.Search(tenantId, searchCriteria, recursive: true);

            if (data.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // Only forms in Completed status reach the conversion.
            var reportData = await ConvertToReportData(tenantId, data.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).ToArray());
            var dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            // The single data source is rendered with the caller's output format and the template
            // set above.
            return await base.Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { dataSource });
        }

        #endregion Overridden Methods

    }
}
