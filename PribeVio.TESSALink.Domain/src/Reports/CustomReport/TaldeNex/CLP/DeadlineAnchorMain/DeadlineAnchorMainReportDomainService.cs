/*
 * Builds the deadline anchor main inspection report. Generate narrows form templates by the titles
 * configured for this custom report, searches the matching forms up to a cap, keeps the passed or
 * completed ones and passes them to ConvertToReportData. That method groups forms by asset and
 * gives each group the sections that FillDeadlineAnchorMainForm builds from each form. It also
 * labels each group with the asset number. FillDeadlineAnchorMainForm pairs each form section with
 * a report option of the same name and turns its fields into measurement rows. The finished model
 * is bound to a Word template under a named data source and rendered by the base report.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.CustomReports;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.TenantPreferences;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.DeadlineAnchorMain
{
    public class DeadlineAnchorMainReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IDeadlineAnchorMainReportDomainService
    {
        /// <summary>
        /// Field names removed from the measurement rows. Names are compared after trimming and
        /// upper-casing, so entries here must stay upper case.
        /// </summary>
        private readonly string[] customFieldNameList = { "MANUFACTURER", "SERIAL NUMBER" };
        private readonly ApplicationOptions _applicationOptions;
        private readonly IReportOptionsDomainService _reportOptionsDomainService = default!;
        private readonly ICustomReportDomainService _customReportDomainService = default!;
        private readonly IFormDomainService _formDomainService = default!;
        private readonly IFormTemplateDomainService _formTemplateDomainService = default!;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService = default!;
        /// <summary>
        /// Key used to load the report options that carry each section's title, image and
        /// description.
        /// </summary>
        private const string customReportCode = "deadlineAnchorMain";
        /// <summary>
        /// Name under which the report model is handed to the template.
        /// </summary>
        private const string dataSourceName = "DeadlineAnchorMainReport";

        public DeadlineAnchorMainReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IFormDomainService formDomainService,
                                        IFormTemplateDomainService formTemplateDomainService, ICustomReportDomainService customReportDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService,
                                        IReportOptionsDomainService reportOptionsDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // FileRepositoryBaseUrl from these options is later combined with the SAS token to
            // build section image URLs.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            // Each injected service is checked here, and a null one throws a TESSALinkException
            // carrying the parameter name.
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException(nameof(reportOptionsDomainService));
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException(nameof(customReportDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
        }

        /// <summary>
        /// Page number flags come from tenant preferences and are set even when no data is found.
        /// Null or empty input sets NoDataFound. A missing report option returns the model without
        /// NoDataFound and without any asset groups.
        /// </summary>
        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            CriticalLoadPathReportModel reportData = new()
            {
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // A single SAS token is generated per report and shared by every image URL built
            // below.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            var criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();
            ReportOption option = await _reportOptionsDomainService.GetByReportId(customReportCode);

            // NoDataFound stays unset here, so this case differs from the empty-input case above.
            if (option == null)
            {
                return reportData;
            }

            // Distinct keeps first-seen order, so forms for assets A, B, A yield two groups, A
            // then B, with A holding the sections of both its forms.
            foreach (string assetId in forms.Select(c => c.Asset.Id).Distinct())
            {
                CriticalLoadPathReportModelForm criticalLoadPathForm = new();

                // Each pass appends to CriticalLoadPathSection, so when an asset has several forms
                // the sections of every form reach the report.
                foreach (IForm frmData in forms.Where(c => c.Asset.Id.Equals(assetId)))
                {
                    // The null-coalesce covers a group whose sections have not been set yet.
                    criticalLoadPathForm.CriticalLoadPathSection = (criticalLoadPathForm.CriticalLoadPathSection ?? Array.Empty<CriticalLoadPathReportModelSection>()).Concat(FillDeadlineAnchorMainForm(frmData.FormSections, sasToken, _applicationOptions.FileRepositoryBaseUrl, option)).ToArray();
                }

                // First cannot fail, because assetId was taken from these same forms; the number
                // comes from the first matching form's asset.
                criticalLoadPathForm.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;

                criticalLoadPathFormList.Add(criticalLoadPathForm);
            }

            reportData.DeadlineAnchorMain = criticalLoadPathFormList.ToArray();

            return reportData;
        }

        #region Main Methods/Async Methods

        /// <summary>
        /// Statements must stay in this order, because FormTemplateIds has to be set on
        /// inputParameter before BuildSearchExpression reads it.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Set on the base property before Report.Generate uses it below.
            TemplateFileName = "DeadlineAnchorMainReport.docx";

            // First throws if no custom report exists for this code. Options is turned to a string
            // and deserialized into CustomReportOptions.
            var customReportOptions = JsonConvert.DeserializeObject<CustomReportOptions>((await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.DeadlineAnchorMainReport))).First().Options.ToString());

            // With no titles configured, FormTemplateIds is left as the caller supplied it.
            if (customReportOptions.ReportTitles != null && customReportOptions.ReportTitles.Any())
            {
                // Titles are trimmed so surrounding spaces in the configuration do not stop a
                // match.
                string[] reportTitleList = customReportOptions.ReportTitles.Select(c => c.Trim()).ToArray();

                SearchCriteria<FormTemplate> formTemplateSearchCriteria = SearchCriteria<FormTemplate>.CreateNew();
                formTemplateSearchCriteria.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitleList);

                IFormTemplate[] formTemplates = await _formTemplateDomainService.Search(tenantId, formTemplateSearchCriteria);

                inputParameter.FormTemplateIds = formTemplates.Select(c => c.Id).ToArray();
            }

            int pageSizeLimit = 5000;

            SearchCriteria<Form> formSearchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            formSearchCriteria.PageNumber = 1;
            // One extra row is requested so a single query shows whether the limit is exceeded:
            // 5001 results means more than 5000 forms match.
            formSearchCriteria.PageSize = pageSizeLimit + 1;

            IForm[] forms = await _formDomainService.Search(tenantId, formSearchCriteria);

            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than " + pageSizeLimit + " forms, please refine your search and try again.");
            }

            // Only Pass and Completed forms reach the report; if none remain, ConvertToReportData
            // marks NoDataFound.
            var reportData = await ConvertToReportData(tenantId, forms.Where(c => c.Status == FormStatus.Pass || c.Status == FormStatus.Completed).ToArray());

            ReportDataSource reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns one section for each form section not in the exception list, in form order.
        /// </summary>
        private CriticalLoadPathReportModelSection[] FillDeadlineAnchorMainForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            var criticalLoadSectionList = new List<CriticalLoadPathReportModelSection>();
            CriticalLoadPathReportModelSection criticalLoadPathSection;
            CriticalLoadPathReportModelMeasurement criticalLoadPathMeasurement;

            // Section names are trimmed and upper-cased before being compared with the exception
            // list.
            var sections = formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper()));

            foreach (FormSection section in sections)
            {
                // The match ignores case and surrounding spaces, and the first option wins if
                // several share a name.
                Options reportOptionDetail = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();
                // A section with no matching option still adds an empty entry instead of being
                // dropped.
                if (reportOptionDetail == null)
                {
                    criticalLoadSectionList.Add(new CriticalLoadPathReportModelSection());
                    continue;
                }

                var criticalLoadPathMeasurementList = new List<CriticalLoadPathReportModelMeasurement>();
                // The listed custom fields, such as the serial number, are left out of the
                // measurement rows.
                foreach (FormField frmField in section.FormFields.Where(c => !customFieldNameList.Contains(c.Name.Trim().ToUpper())))
                {
                    // The name is sentence-cased: the first character is upper-cased and the rest
                    // lower-cased, so "BOLT TORQUE" becomes "Bolt torque".
                    criticalLoadPathMeasurement = new CriticalLoadPathReportModelMeasurement
                    {
                        FieldName = char.ToUpper(frmField.Name[0]) + frmField.Name.ToLower().Substring(1),
                        FieldValue = frmField.Value?.ToString(),
                        IsPassFail = frmField.IsPassFail
                    };

                    criticalLoadPathMeasurementList.Add(criticalLoadPathMeasurement);
                }

                // Exact name match only; the drawing note is appended after the field rows.
                if (section.Name.Trim().ToUpper().Equals("MAIN DEADLINE ANCHOR INSPECTION"))
                {
                    criticalLoadPathMeasurement = new()
                    {
                        FieldName = "\r\nNote: See Appendix L for Deadline Anchor drawings and torque charts.",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    };

                    criticalLoadPathMeasurementList.Add(criticalLoadPathMeasurement);
                }

                // A prefix match, so names that extend this text also get the MPI row, which
                // Insert(0) puts ahead of the field rows.
                if (section.Name.Trim().ToUpper().StartsWith("MAIN DEADLINE ANCHOR MAGNETIC PARTICLE INSPECTION"))
                {
                    criticalLoadPathMeasurement = new()
                    {
                        FieldName = "Magnetic Particle Inspection (MPI).\r\nDisassemble and MPI the deadline anchor and components",
                        FieldValue = string.Empty,
                        IsPassFail = false
                    };

                    criticalLoadPathMeasurementList.Insert(0, criticalLoadPathMeasurement);
                }

                // The option's first tenant id is used to locate the section image, and First
                // throws if the list is empty.
                var tenantId = reportOptionDetail.TenantIds.First();

                // The option name is lower-cased and title-cased with the current culture, so
                // "MAIN DEADLINE ANCHOR INSPECTION" becomes "Main Deadline Anchor Inspection".
                criticalLoadPathSection = new()
                {
                    SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(reportOptionDetail.OptionName.ToLower()),
                    CriticalLoadPathMeasurement = criticalLoadPathMeasurementList.ToArray(),
                    ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, reportOptionDetail.SectionImage, sasToken),
                    Description = reportOptionDetail.Description,
                };

                criticalLoadSectionList.Add(criticalLoadPathSection);
            }

            return criticalLoadSectionList.ToArray();
        }

        #endregion
    }
}
