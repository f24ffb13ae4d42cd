/*
 * Builds the power rotating hook adapters report. Generate loads the tenant's custom report
 * configuration and, when it lists report titles, narrows the form search to templates carrying
 * those titles. It fetches up to 5000 forms, keeps the passed and failed ones and hands them to
 * ConvertToReportData. That method groups the forms by asset and, through
 * FillPowerRotatingHookAdaptersForm, turns each form's fields into measurement rows under a
 * section whose title, image and description come from the stored report option. The resulting
 * model is wrapped in a named data source and rendered from a Word template by the base report.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.CriticalLoadPathReportUtils;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.PowerRotatingHookAdapters
{
    #region class PowerRotatingHookAdaptersReportDomainService

    /// <summary>
    /// Represents a power rotating hook adapters report domain service.
    /// </summary>
    public class PowerRotatingHookAdaptersReportDomainService :
        ReportDomainService<ISafetyReportInputParameters>,
        IPowerRotatingHookAdaptersReportDomainService
    {
        /// <summary>
        /// The five domain services are each null-checked and raise TESSALinkException when
        /// missing; application context, report, file service and current user go to the base
        /// class.
        /// </summary>
        public PowerRotatingHookAdaptersReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService,
            IFormDomainService formDomainService, IFormTemplateDomainService formTemplateDomainService, ICustomReportDomainService customReportDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService,
            IReportOptionsDomainService reportOptionsDomainService)

            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Options are read once; their FileRepositoryBaseUrl is the base for every section
            // image URL built later.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            
            this._formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            this._reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException(nameof(reportOptionsDomainService));
            this._formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
            this._customReportDomainService = customReportDomainService ?? throw new TESSALinkException(nameof(customReportDomainService));
            this._tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
        }

        #region Constants

        /// <summary>
        /// Report id used to fetch the ReportOption that supplies the section title, image and
        /// description.
        /// </summary>
        private const string customReportCode = "powerRotatingHookAdapters";
        /// <summary>
        /// Name under which the report model is handed to the report generator.
        /// </summary>
        private const string dataSourceName = "PowerRotatingHookAdaptersReport";
        /// <summary>
        /// Fields left out of the measurement rows. Field names are trimmed and upper-cased before
        /// the check, so these entries must stay upper case; a field named "Serial number " is
        /// excluded.
        /// </summary>
        private readonly string[] customFieldNameList = new string[]
        {
            "MANUFACTURER/ MODEL",
            "SERIAL NUMBER"
        };

        #endregion

        #region Protected Members

        #region Fields

        private readonly ApplicationOptions _applicationOptions;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;

        #endregion

        #endregion

        #region Operations

        /// <summary>
        /// Tenant preferences are read before the empty check, so the page-number flags are set
        /// even on an empty result.
        /// </summary>
        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            CriticalLoadPathReportModel reportData = new CriticalLoadPathReportModel
            {
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };
            // A null or empty array marks NoDataFound and skips the token, option lookup and asset
            // grouping.
            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // One SAS token is generated per report and reused for every image URL.
            string sasToken = base.UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            List<CriticalLoadPathReportModelForm> criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();

            ReportOption reportOption = await _reportOptionsDomainService.GetByReportId(customReportCode);
            // Without a stored option the model goes back with no assets and with NoDataFound
            // still false.
            if (reportOption == null)
            {
                return reportData;
            }

            // Distinct asset ids keep first-seen order: forms for assets A, B, A give two entries,
            // A holding both of its forms' sections, then B.
            foreach (string assetId in forms.Select(c => c.Asset.Id).Distinct())
            {
                CriticalLoadPathReportModelForm criticalLoadPathForm = new CriticalLoadPathReportModelForm();
                // Every form for the asset appends to CriticalLoadPathSection, so the sections of
                // all matching forms reach the report, in array order.
                foreach (IForm form in forms.Where(c => c.Asset.Id.Equals(assetId)))
                {
                    // The null-coalesce lets the first form start from an empty array.
                    criticalLoadPathForm.CriticalLoadPathSection = (criticalLoadPathForm.CriticalLoadPathSection ?? Array.Empty<CriticalLoadPathReportModelSection>()).Concat(FillPowerRotatingHookAdaptersForm(form.FormSections, sasToken, _applicationOptions.FileRepositoryBaseUrl, reportOption)).ToArray();
                }
                // The serial number is the Number of the first matching form's asset.
                criticalLoadPathForm.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;
                criticalLoadPathFormList.Add(criticalLoadPathForm);
            }
            reportData.PowerRotatingHookAdapters = criticalLoadPathFormList.ToArray();
            return reportData;
        }

        /// <summary>
        /// Flattens the fields of every kept section into one measurement list and returns a
        /// single-section array, so each form contributes exactly one section.
        /// </summary>
        public CriticalLoadPathReportModelSection[] FillPowerRotatingHookAdaptersForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            List<CriticalLoadPathReportModelSection> formSectionList = new List<CriticalLoadPathReportModelSection>();
            List<CriticalLoadPathReportModelMeasurement> criticalLoadPathMeasurementList = new List<CriticalLoadPathReportModelMeasurement>();

            // Section names are trimmed and upper-cased before being checked against the shared
            // exception list.
            foreach (FormSection formSection in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
            {
                foreach (FormField formField in formSection.FormFields.Where(c => !customFieldNameList.Contains(c.Name.Trim().ToUpper())))
                {
                    // FieldName keeps the first character upper case and lowers the rest, so "LOAD
                    // TEST" becomes "Load test"; a null value gives a null FieldValue.
                    criticalLoadPathMeasurementList.Add(new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = char.ToUpper(formField.Name[0]) + formField.Name.ToLower().Substring(1),
                        FieldValue = formField.Value?.ToString(),
                        IsPassFail = formField.IsPassFail
                    });
                }
            }
            // Insert at index 1 puts the disassembly note right after the first measurement; with
            // no measurement it is the only row.
            criticalLoadPathMeasurementList.Insert(Math.Min(1, criticalLoadPathMeasurementList.Count), new CriticalLoadPathReportModelMeasurement { FieldName = "\r\nMagnetic Particle Inspection (MPI). Disassembly required.\r\n", FieldValue = string.Empty, IsPassFail = false });
            // Only the first option is used: its first tenant id forms the image path, and its
            // name, image and description fill the section.
            var tenantId = reportOption.Options.Select(c => c.TenantIds.First()).First();
            // ToTitleCase turns "power rotating hook adapters" into "Power Rotating Hook Adapters"
            // under the current culture; words already in all capitals are left as they are.
            formSectionList.Add(new CriticalLoadPathReportModelSection
            {
                SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(reportOption.Options.Select(c => c.OptionName).First()),
                CriticalLoadPathMeasurement = criticalLoadPathMeasurementList.ToArray(),
                ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, reportOption.Options.Select(c => c.SectionImage).First(), sasToken),
                Description = reportOption.Options.Select(c => c.Description).First()

            });
            // Returns a one-element array, which ConvertToReportData concatenates per asset.
            return formSectionList.ToArray();
        }

        /// <summary>
        /// Generates the report based on the specified input parameter
        /// </summary>
        /// <param name="inputParameter">An input parameter.</param>
        /// <returns>An awaitable task returning a byte collection.</returns>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Set before rendering, since the base Report.Generate call below reads it.
            base.TemplateFileName = "PowerRotatingHookAdaptersReport.docx";

            // The custom report code comes from the enum member, and the first matching record's
            // Options JSON is deserialized into the configuration.
            var reportOptions = await _customReportDomainService.GetByCode(tenantId, GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.PowerRotatingHookAdaptersReport));
            var reportConfig = JsonConvert.DeserializeObject<CustomReportOptions>(reportOptions.First().Options.ToString());

            // With titles configured, the trimmed titles select matching templates and replace the
            // input's FormTemplateIds; otherwise the ids the caller passed are kept.
            if (reportConfig.ReportTitles != null && reportConfig.ReportTitles.Any())
            {
                var reportTitles = reportConfig.ReportTitles.Select(c => c.Trim()).ToArray();
                SearchCriteria<FormTemplate> searchCriteriaForFormTemplate = SearchCriteria<FormTemplate>.CreateNew();
                searchCriteriaForFormTemplate.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
                var formTemplates = await _formTemplateDomainService.Search(tenantId, searchCriteriaForFormTemplate, true);
                inputParameter.FormTemplateIds = formTemplates.Select(c => c.Id).ToArray();
            }
            // Requesting one more than the limit shows an overflow without a separate count: 5000
            // forms pass, 5001 throw.
            int pageSizeLimit = 5000;
            SearchCriteria<Form> searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchCriteria.PageNumber = 1;
            searchCriteria.PageSize = pageSizeLimit + 1; // Test if there is more than given allowed presented every time
            var forms = await _formDomainService.Search(tenantId, searchCriteria, true);
            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // Only forms in Pass or Fail status reach the report; if none remain, the model is
            // marked NoDataFound.
            CriticalLoadPathReportModel reportData = await ConvertToReportData(tenantId, forms.Where(c => c.Status == FormStatus.Pass || c.Status == FormStatus.Fail).ToArray());
            ReportDataSource reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);
            // Rendered in the caller's OutputFormat with the single named data source.
            return await base.Report.Generate(tenantId, base.TemplateFileName, inputParameter.OutputFormat, new ReportDataSource[] { reportDataSource });
        }

        #endregion
    }

    #endregion
}
