/*
 * Builds the traveling block main inspection report. Generate reads the tenant's custom report
 * options, limits the form search to templates with the configured report titles, and fetches up
 * to 5000 forms. It keeps only completed forms for ConvertToReportData. That method groups the
 * forms by asset and calls FillTravelingBlockMainForm for each form's sections. Sections are
 * matched by name to the stored report option, which supplies the title, description and image.
 * The utility classes add the pass/fail pairing and the fixed note rows. The finished model is
 * handed to the report engine under a fixed data source name with a docx template.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.CustomReports;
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

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockMain
{
    public class TravelingBlockMainReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ITravelingBlockMainReportDomainService
    {
        private readonly ApplicationOptions _applicationOptions;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        /// <summary>
        /// Report id used to load the ReportOption that defines section titles, descriptions and
        /// images.
        /// </summary>
        private const string customReportCode = "travelingBlockMain";
        /// <summary>
        /// Name under which the model is registered in the ReportDataSource for the template.
        /// </summary>
        private const string dataSourceName = "TravelingBlockMainReport";

        public TravelingBlockMainReportDomainService(
            IApplicationContext applicationContext,
            IReport report,
            ICurrentUser currentUser,
            IFileDomainService fileDomainService,
            IFormDomainService formDomainService,
            IFormTemplateDomainService formTemplateDomainService,
            ICustomReportDomainService customReportDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService,
            IReportOptionsDomainService reportOptionsDomainService
            ) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // FileRepositoryBaseUrl from these options is used to build section image URLs.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            // Each injected domain service is required; a null one throws a TESSALinkException
            // carrying the parameter name.
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException(nameof(reportOptionsDomainService));
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException(nameof(customReportDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
        }

        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            // Preferences are read before the empty check, so even a "no data" report keeps the
            // page-number settings.
            ITenantPreferences tenantPreference = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            CriticalLoadPathReportModel reportData = new CriticalLoadPathReportModel()
            {
                ShowPageNumber = tenantPreference.ShowReportPageNumber,
                ShowTotalPages = tenantPreference.ShowReportTotalPages,
            };

            // A null or empty form array marks the model as NoDataFound and skips all other
            // lookups.
            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // One SAS token is made per report and shared by every image URL in it.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            List<CriticalLoadPathReportModelForm> criticalLoadPathFormList = new();
            ReportOption reportOption = await _reportOptionsDomainService.GetByReportId(customReportCode);

            // If no report option is stored, the model is returned with neither NoDataFound set
            // nor any asset entries.
            if (reportOption == null)
            {
                return reportData;
            }

            // One report entry is built per distinct asset id, and every form must have a non-null
            // Asset.
            foreach (var assetId in forms.Select(c => c.Asset.Id).Distinct())
            {
                CriticalLoadPathReportModelForm travelingBlockMainForm = new CriticalLoadPathReportModelForm();

                IForm[] assetForms = forms.Where(c => c.Asset.Id.Equals(assetId)).ToArray();

                // The sections of every form of the asset are collected in form order.
                List<CriticalLoadPathReportModelSection> assetSections = new();
                foreach (IForm form in assetForms)
                {
                    assetSections.AddRange(FillTravelingBlockMainForm(form.FormSections, sasToken, _applicationOptions.FileRepositoryBaseUrl, reportOption));
                }
                travelingBlockMainForm.CriticalLoadPathSection = assetSections.ToArray();

                // Serial number comes from the first form of the asset; assetForms already holds the
                // same forms.
                travelingBlockMainForm.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;

                criticalLoadPathFormList.Add(travelingBlockMainForm);
            }

            // All asset entries go into the TravelingBlockMainSide property of the model.
            reportData.TravelingBlockMainSide = criticalLoadPathFormList.ToArray();

            return reportData;
        }

        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Set before Report.Generate, which receives this template name.
            this.TemplateFileName = "TravelingBlockMainReport.docx";

            // The whole options JSON is lower-cased before it is deserialized, so title strings
            // arrive in lower case. The lookup code is the EnumMember value of
            // TravelingBlockMainReport. First throws if the tenant has no custom report with that
            // code.
            CustomReportOptions reportOptions = JsonConvert.DeserializeObject<CustomReportOptions>((await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.TravelingBlockMainReport))).First().Options.ToString().ToLower());

            // Without configured titles, the caller's FormTemplateIds are left as they are.
            if (reportOptions.ReportTitles != null && reportOptions.ReportTitles.Any())
            {
                string[] trimmedReportTitles = reportOptions.ReportTitles.Select(c => c.Trim()).ToArray();
                SearchCriteria<FormTemplate> formCriteria = SearchCriteria<FormTemplate>.CreateNew();
                formCriteria.AddItem("reportTitle", SearchCriteriaOperation.In, trimmedReportTitles);
                IFormTemplate[] formTemplates = await _formTemplateDomainService.Search(tenantId, formCriteria, true);
                inputParameter.FormTemplateIds = formTemplates.Select(c => c.Id).ToArray();
            }

            // Asking for one more form than the limit shows whether the limit is exceeded. If 5001
            // forms come back, the report is refused, while exactly 5000 passes.
            int pageSizeLimit = 5000;
            SearchCriteria<Model.Forms.Form> criteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            criteria.PageNumber = 1;
            criteria.PageSize = pageSizeLimit + 1;

            IForm[] forms = await _formDomainService.Search(tenantId, criteria, true);

            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // Only forms with Completed status reach the report model.
            CriticalLoadPathReportModel travelingBlockMainReport = await ConvertToReportData(tenantId, forms.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).ToArray());
            ReportDataSource dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, travelingBlockMainReport);
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, dataSource);
        }

        /// <summary>
        /// Turns a form's sections into report sections, one per section not in ExceptionList.
        /// </summary>
        private CriticalLoadPathReportModelSection[] FillTravelingBlockMainForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            List<CriticalLoadPathReportModelSection> sectionList = new();

            // Section names must be non-null, because each one is trimmed and upper-cased before
            // the ExceptionList check.
            foreach (FormSection section in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
            {
                // The report option is matched to the section by trimmed, case-insensitive name,
                // and the first match is used.
                Options option = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();

                if (option == null)
                {
                    // A section without a matching option still adds an empty entry, so the count
                    // stays one per kept section.
                    sectionList.Add(new CriticalLoadPathReportModelSection());
                    continue;
                }

                List<CriticalLoadPathReportModelMeasurement> clpMeasurementList = new();

                for (int i = 0; i < section.FormFields.Length; i++)
                {
                    FormField field = section.FormFields[i];
                    bool isPassFail = field.IsPassFail;
                    string? fieldValue = field.Value?.ToString();
                    // The first letter is upper-cased and the rest lower-cased, so "MAIN SHAFT"
                    // becomes "Main shaft". An empty field name would throw here.
                    string fieldName = field.Name[0].ToString().ToUpper() + field.Name.ToLower().Substring(1);

                    var containsRadius = field.Name.ToUpper().Contains("RADIUS");
                    var containsDeflection = field.Name.ToUpper().Contains("DEFLECTION");

                    if ((containsRadius || containsDeflection) && i + 1 < section.FormFields.Length)
                    {
                        // Radius and deflection fields come in pairs: this field gives the label
                        // and value, and the next field holds the pass/fail answer, which is
                        // skipped by the loop. A pair field in last place has no partner and is
                        // added as a plain row.
                        i++;
                        // Radius is checked before deflection. Radius names get the "Sheave X -
                        // value" label, and deflection names get the "X: value inches" label.
                        fieldName = containsRadius ?
                            TravelingBlockMainReportUtils.FillFieldNameMain(field.Name, field.Value?.ToString()) :
                            TravelingBlockMainReportUtils.FillFieldNameGrooveWear(field.Name, field.Value?.ToString());
                        // i has already moved on, so CheckValue reads the paired field and gives
                        // Pass, Fail or null.
                        fieldValue = CriticalLoadPathReportUtils.CheckValue(section.FormFields[i]);
                        isPassFail = true;

                    }

                    // A null value becomes an empty string in the row.
                    clpMeasurementList.Add(new()
                    {
                        FieldName = fieldName,
                        FieldValue = fieldValue ?? string.Empty,
                        IsPassFail = isPassFail
                    });
                }

                // Case-sensitive and on the untrimmed name. A "RADIUS WEAR" section gets the
                // groove heading and chart note, and any other section containing "MAIN" gets the
                // wobble and becket pin notes.
                if (section.Name.Contains("MAIN") || section.Name.Contains("RADIUS WEAR"))
                {
                    TravelingBlockMainReportUtils.AddInfoInMeansurement(clpMeasurementList, section.Name.Contains("RADIUS WEAR"));
                }

                // The first tenant id of the option locates the section image; an option with no
                // tenant ids throws.
                string tenantId = option.TenantIds.First();

                sectionList.Add(new()
                {
                    SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(option.OptionName.ToLower()),
                    CriticalLoadPathMeasurement = clpMeasurementList.ToArray(),
                    ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, option.SectionImage, sasToken),
                    Description = option.Description,
                });

            }

            return sectionList.ToArray();
        }
    }
}
