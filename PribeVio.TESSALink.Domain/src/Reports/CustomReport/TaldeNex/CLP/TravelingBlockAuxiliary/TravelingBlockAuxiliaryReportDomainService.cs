/*
 * Builds the data for a Traveling Block Auxiliary report and renders it through a Word template.
 * Generate reads the custom report's JSON options to find report titles, limits the form search to
 * templates with those titles, fetches at most 5000 forms and passes the completed ones to
 * ConvertToReportData. ConvertToReportData groups the forms by asset and gives each asset one
 * entry, whose sections come from FillTravelingBlockAuxiliaryForm. FillTravelingBlockAuxiliaryForm
 * uses a ReportOption looked up by a fixed code, and one SAS token per report, to build image
 * URLs. The finished model is wrapped in a named data source and rendered by the base class's
 * Report.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockAuxiliary;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.TenantPreferences;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockAuxiliary
{
    /// <summary>
    /// Extends the generic report service with safety-report input parameters, and hands the report
    /// engine and file service to the base class.
    /// </summary>
    public class TravelingBlockAuxiliaryReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ITravelingBlockAuxiliaryReportDomainService
    {
        #region Fields
        /// <summary>
        /// Key that ConvertToReportData passes to the report-options service. Generate looks up the
        /// custom report by an enum-derived code instead.
        /// </summary>
        private const string customReportCode = "travelingBlockAuxiliary";
        private readonly ApplicationOptions _applicationOptions;
        /// <summary>
        /// Name under which the model is registered in the ReportDataSource that the template reads
        /// from.
        /// </summary>
        private const string dataSourceName = "TravelingBlockAuxiliaryReport";

        /// <summary>
        /// Matched by substring against the upper-cased field name, so a field named "Groove
        /// radius" ("GROOVE RADIUS") counts as a paired field.
        /// </summary>
        private readonly string[] customFieldNameList = new string[] { "RADIUS", "DEFLECTION" };
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;

        #endregion Fields

        #region Constructor

        public TravelingBlockAuxiliaryReportDomainService(IApplicationContext applicationContext, IReport report,
            ICurrentUser currentUser, IFileDomainService fileDomainService,
            IFormDomainService formDomainService, IFormTemplateDomainService formTemplateDomainService,
            ICustomReportDomainService customReportDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService,
            IReportOptionsDomainService reportOptionsDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Read once at construction. It supplies FileRepositoryBaseUrl for the section image
            // URLs.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            // Each injected service is checked here. A null service throws TESSALinkException
            // carrying the parameter name.
            _formDomainService = formDomainService ?? throw new TESSALinkException("formDomainService");
            _reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException("reportOptionsDomainService");
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException("formTemplateDomainService");
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException("customReportDomainService");
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException("tenantPreferencesDomainService");
        }

        #endregion Constructor

        #region Public Methods

        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            // Preferences are fetched before the empty check, so even a no-data report carries the
            // page-number settings.
            ITenantPreferences tenantPreference = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            var reportData = new CriticalLoadPathReportModel
            {
                ShowPageNumber = tenantPreference.ShowReportPageNumber,
                ShowTotalPages = tenantPreference.ShowReportTotalPages
            };

            // Null and empty input are treated the same and flagged with NoDataFound.
            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // One token is generated per report and reused for every section image URL.
            string sasToken = UnitOfWork.GetFileRepository<Ignite.Domain.Files.File>().GenerateSasToken();

            List<CriticalLoadPathReportModelForm> criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();
            ReportOption reportOption = await _reportOptionsDomainService.GetByReportId(customReportCode);

            // With no option for customReportCode, the model returns with only its paging flags:
            // NoDataFound is not set and TravelingBlockAuxiliary is not assigned.
            if (reportOption == null)
            {
                return reportData;
            }

            // Distinct keeps the order in which asset ids first appear, so report entries follow
            // the input order of assets.
            foreach (string assetId in forms.Select(c => c.Asset.Id).Distinct())
            {
                var criticalLoadPathForm = new CriticalLoadPathReportModelForm();
                foreach (IForm form in forms.Where(c => c.Asset.Id.Equals(assetId)))
                {
                    // Each pass of this loop appends to CriticalLoadPathSection, so when an asset
                    // has several forms the sections of every matching form reach the report.
                    criticalLoadPathForm.CriticalLoadPathSection = (criticalLoadPathForm.CriticalLoadPathSection ?? new CriticalLoadPathReportModelSection[0]).Concat(FillTravelingBlockAuxiliaryForm(form.FormSections, sasToken, _applicationOptions.FileRepositoryBaseUrl, reportOption)).ToArray();
                }
                // The serial number comes from the Asset of the first form with this id.
                criticalLoadPathForm.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;
                criticalLoadPathFormList.Add(criticalLoadPathForm);
            }
            reportData.TravelingBlockAuxiliary = criticalLoadPathFormList.ToArray();
            return reportData;
        }

        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Set on the base-class property before Report.Generate reads it.
            TemplateFileName = "TravelingBlockAuxiliaryReport.docx";

            //get report title from CLP Report JSON option
            CustomReportOptions reportOption = JsonConvert.DeserializeObject<CustomReportOptions>(
               (await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.
              GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.TravelingBlockAuxiliaryReport)))
              .First().Options.ToString());

            //Check if report titles are set, then add it to the search criteria.
            if (reportOption.ReportTitles != null && reportOption.ReportTitles.Any())
            {
                // Titles are trimmed so that stray whitespace in the options does not stop them
                // matching templates.
                string[] reportTitles = reportOption.ReportTitles.Select(c => c.Trim()).ToArray();
                //fetching all published templates by their report titles.
                var formTemplateSearchCriteria = SearchCriteria<FormTemplate>.CreateNew();
                // The In operation selects templates whose reportTitle equals any of the
                // configured titles.
                formTemplateSearchCriteria.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);

                //gets all FormTemplete Related to above criteria
                IFormTemplate[] formTemplates = await _formTemplateDomainService.Search(tenantId, formTemplateSearchCriteria, true);
                // This replaces any template ids the caller supplied. When no titles are
                // configured, the caller's ids are left as they were.
                inputParameter.FormTemplateIds = formTemplates.Select(c => c.Id).ToArray();
            }

            int pageSizeLimit = 5000;

            SearchCriteria<Form> searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);

            //we want to return 5000 forms and if complete number os forms is more than 5000 then we will throw the exception
            searchCriteria.PageNumber = 1;
            // One form beyond the limit is requested, so a full page shows there are more than
            // 5000 without a separate count. For example, 5001 returned throws, while 5000
            // proceeds.
            searchCriteria.PageSize = pageSizeLimit + 1;

            IForm[] forms = await _formDomainService.Search(tenantId, searchCriteria, true);
            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException($@"This report contains more than 5000 forms, please refine your search and try again.");
            }

            // Only forms with Completed status reach the report model.
            CriticalLoadPathReportModel reportData = await ConvertToReportData(tenantId, forms.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).ToArray());
            ReportDataSource dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            // Returns the rendered document bytes in the output format the caller asked for.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, dataSource);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// this method would fill all the data in the section with specific db 
        /// </summary>
        /// <param name="formSections">form section that needs to be fill</param>
        /// <param name="sasToken">sasToken for accessing file from file repo</param>
        /// <returns>returns criticalLoadPath int the form of report model.</returns>
        private CriticalLoadPathReportModelSection[] FillTravelingBlockAuxiliaryForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            // Holds one entry per form section not in the exception list, in form order, including
            // empty placeholders.
            var sectionList = new List<CriticalLoadPathReportModelSection>();

            // Sections whose trimmed, upper-cased name is in ExceptionList are skipped with no
            // placeholder.
            foreach (var section in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
            {
                // The option is matched to the section name ignoring case and surrounding
                // whitespace, and the first match wins.
                var option = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();
                if (option == null)
                {
                    // A section without an option still adds an empty section, so it appears as a
                    // blank entry.
                    sectionList.Add(new CriticalLoadPathReportModelSection());
                    continue;
                }
                var reportModelMeasurementList = new List<CriticalLoadPathReportModelMeasurement>();
                for (int i = 0; i < section.FormFields.Length; i++)
                {
                    var formField = section.FormFields[i];
                    bool isPassFailed = formField.IsPassFail;
                    // A null Value gives null here, which becomes an empty string when the row is
                    // added.
                    string checkFieldValue = formField.Value?.ToString();
                    // Capitalizes the first letter and lower-cases the rest, e.g. "WEAR DEPTH"
                    // becomes "Wear depth".
                    string formattedFieldName = char.ToUpper(formField.Name[0]) + formField.Name.ToLower().Substring(1);
                    //These two fields are designed as number, number. required by new add sections. We needed to modify the fill values in this report.
                    if (customFieldNameList.Any(formattedFieldName.ToUpper().Contains) && i + 1 < section.FormFields.Length)
                    {
                        // RADIUS and DEFLECTION fields come as a pair: this field supplies the
                        // label and its value, and the following field supplies the checked value,
                        // so the index skips past the partner. Such a field that is the last in the
                        // section has no partner and is added as a plain row.
                        i++;
                        // The label is built from this field's name and value together with the
                        // partner field's value.
                        formattedFieldName = TravelingBlockAuxiliaryReportUtils.FillFieldNameTravelingBloclAuxCustom(formField.Name, formField.Value?.ToString(), section.FormFields[i].Value?.ToString());
                        checkFieldValue = CriticalLoadPathReportUtils.CheckValue(section.FormFields[i]);
                        // Paired rows are always shown as pass/fail, whatever the first field's
                        // flag said.
                        isPassFailed = true;
                    }

                    reportModelMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
                    {
                        FieldName = formattedFieldName,
                        FieldValue = checkFieldValue ?? string.Empty,
                        IsPassFail = isPassFailed,
                    });
                }
                // Sections whose name starts with this prefix get extra rows from the utility,
                // appended after the field rows.
                if (section.Name.Trim().ToUpper().StartsWith("TRAVELING BLOCK AUXILIARY"))
                {
                    TravelingBlockAuxiliaryReportUtils.AddInfoTravelingAux(reportModelMeasurementList);
                }
                // The check is independent of the previous one, so a name matching both prefixes
                // would get both sets of rows.
                if (section.Name.Trim().ToUpper().StartsWith("SHEAVE GROOVE RADIUS"))
                {
                    TravelingBlockAuxiliaryReportUtils.AddInfoSheaveGroove(reportModelMeasurementList);
                }
                // The image path uses the option's first tenant id, and First throws if the option
                // lists none.
                string tenantId = option.TenantIds.First();
                sectionList.Add(new CriticalLoadPathReportModelSection()
                {
                    SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(option.OptionName.ToLower()),
                    CriticalLoadPathMeasurement = reportModelMeasurementList.ToArray(),
                    ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, option.SectionImage, sasToken),
                    Description = option.Description
                });
            }

            // ConvertToReportData concatenates this array onto the asset's sections, once per
            // form.
            return sectionList.ToArray();
        }

        #endregion Private Methods
    }
}
