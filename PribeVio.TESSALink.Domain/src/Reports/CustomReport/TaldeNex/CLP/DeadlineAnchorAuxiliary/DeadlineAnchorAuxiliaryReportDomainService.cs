/*
 * Builds the deadline anchor auxiliary report from completed or passed inspection forms. Generate
 * reads the tenant's custom report options and turns the configured report titles into form
 * template ids. It then searches forms, capped at 5000, and passes the completed or passed ones to
 * ConvertToReportData. That method groups the forms by asset and builds each form's sections with
 * FillDeadlineAnchorAuxiliaryForm. FillDeadlineAnchorAuxiliaryForm matches section names against
 * the report options and adds fixed note rows for two deadline anchor sections. The finished model
 * goes into a named data source that Report.Generate renders with a .docx template.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.CustomReports;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Domain.Reports.Safety;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.DeadlineAnchorAuxiliary
{
    public class DeadlineAnchorAuxiliaryReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IDeadlineAnchorAuxiliaryReportDomainService
    {
        private readonly ApplicationOptions _applicationOptions;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        /// <summary>
        /// Passed to GetByReportId as the report id whose option list drives section matching.
        /// </summary>
        private const string customReportCode = "deadlineAnchorAuxiliary";
        /// <summary>
        /// Name under which the report model is handed to Report.Generate.
        /// </summary>
        private const string dataSourceName = "DeadlineAnchorAuxiliaryReport";
        public DeadlineAnchorAuxiliaryReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IFormDomainService formDomainService, IFormTemplateDomainService formTemplateDomainService, ICustomReportDomainService customReportDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService, IReportOptionsDomainService reportOptionsDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Only FileRepositoryBaseUrl is read from these options, when section image URLs are
            // built.
            this._applicationOptions = applicationContext.ApplicationOptions.Value;
            // A missing dependency throws TESSALinkException carrying the parameter name; the
            // dependencies handed to the base constructor are not checked here.
            this._formDomainService = formDomainService ?? throw new TESSALinkException("formDomainService");
            this._reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException("reportOptionsDomainService");
            this._formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException("formTemplateDomainService");
            this._customReportDomainService = customReportDomainService ?? throw new TESSALinkException("customReportDomainService");
            this._tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException("tenantPreferencesDomainService");
        }

        /// <summary>
        /// converts a form to Report data model
        /// </summary>
        /// <param name="tenantId">this is the parameter to provide tenant id</param>
        /// <param name="forms">this is the parameter to provide collection of IForm</param>
        /// <returns>it returns a report data model for deadline anchor auxiliary report</returns>
        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            // Preferences are fetched before the empty check, so even an empty report carries the
            // page number settings.
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            CriticalLoadPathReportModel reportData = new CriticalLoadPathReportModel() { ShowPageNumber = tenantPreferences.ShowReportPageNumber, ShowTotalPages = tenantPreferences.ShowReportTotalPages };

            // With no forms the model is flagged NoDataFound and DeadlineAnchorAuxiliary stays
            // unset.
            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // One token is generated per report and shared by every section image URL.
            string sasToken = base.UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            List<CriticalLoadPathReportModelForm> criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();

            ReportOption reportOption = await _reportOptionsDomainService.GetByReportId(customReportCode);
            // Without report options the model comes back with neither sections nor the
            // NoDataFound flag, so the report is empty but not marked as such.
            if (reportOption == null)
            {
                return reportData;
            }

            // One report entry per distinct asset, in first-seen order; forms on assets A, B, A
            // give two entries, and A's entry holds the sections of the first and third forms.
            foreach (string assetId in forms.Select(c => c.Asset.Id).Distinct())
            {
                CriticalLoadPathReportModelForm criticalLoadPathForm = new CriticalLoadPathReportModelForm();

                foreach (IForm item in forms.Where(c => c.Asset.Id.Equals(assetId)))
                {
                    // Each pass appends, so when an asset has several forms the sections of every
                    // matching form reach the report, in form order.
                    criticalLoadPathForm.CriticalLoadPathSection = (criticalLoadPathForm.CriticalLoadPathSection ?? Array.Empty<CriticalLoadPathReportModelSection>()).Concat(FillDeadlineAnchorAuxiliaryForm(item.FormSections, sasToken, _applicationOptions.FileRepositoryBaseUrl, reportOption)).ToArray();
                }

                // The serial number comes from the first form on this asset; First cannot fail
                // here because assetId was taken from these same forms.
                criticalLoadPathForm.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;
                criticalLoadPathFormList.Add(criticalLoadPathForm);
            }

            reportData.DeadlineAnchorAuxiliary = criticalLoadPathFormList.ToArray();

            return reportData;
        }

        /// <summary>
        /// generate report file
        /// </summary>
        /// <param name="tenantId">this is the parameter to provide tenant id</param>
        /// <param name="inputParameter">this is the parameter to provide input parameter details</param>
        /// <returns>it return a report file in byte array</returns>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Set first so the template name is in place before Report.Generate is called below.
            this.TemplateFileName = "DeadlineAnchorAuxiliaryReport.docx";
            //Get report options
            CustomReportOptions customReportOptions = JsonConvert.DeserializeObject<CustomReportOptions>((await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.DeadlineAnchorAuxiliaryReport))).First().Options.ToString());

            if (customReportOptions.ReportTitles != null && customReportOptions.ReportTitles.Any())
            {
                // Titles are trimmed so stray spaces in the configuration do not break the In
                // match on reportTitle.
                string[] reportTitles = customReportOptions.ReportTitles.Select(c => c.Trim()).ToArray();

                var searchCriteriaFormTemplate = Ignite.Search.SearchCriteria<FormTemplate>.CreateNew();
                searchCriteriaFormTemplate.AddItem("reportTitle", Ignite.Search.SearchCriteriaOperation.In, reportTitles);

                IFormTemplate[] formTemplates = await _formTemplateDomainService.Search(tenantId, searchCriteriaFormTemplate, true);

                // This overwrites whatever template ids the caller supplied, and it mutates the
                // caller's parameter object; if no template matches, the array is empty.
                inputParameter.FormTemplateIds = formTemplates.Select(c => c.Id).ToArray();
            }

            int pageSizeLimit = 5000;
            var searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchCriteria.PageNumber = 1;
            // Asking for one more than the limit reveals an overflow: 5001 results mean more than
            // 5000 forms match.
            searchCriteria.PageSize = pageSizeLimit + 1;
            IForm[] forms = await _formDomainService.Search(tenantId, searchCriteria, true, false);

            // The limit is checked against all statuses, before the completed and pass filter
            // below is applied.
            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            //convert forms into report data
            CriticalLoadPathReportModel reportData = await ConvertToReportData(tenantId, forms.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Pass).ToArray());

            //Genarate report
            ReportDataSource dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            return await Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, dataSource);
        }

        /// <summary>
        /// Upper-case names of fields left out of the measurement rows; each field name is trimmed
        /// and upper-cased before it is compared.
        /// </summary>
        private static readonly string[] customFieldNameList = new string[] { "MANUFACTURER/ MODEL", "SERIAL NUMBER" };

        /// <summary>
        /// fills a form with data
        /// </summary>
        /// <param name="formSections">This is the parameter to provide form sections</param>
        /// <param name="sasToken">This is the parameter to provide sas token</param>
        /// <param name="fileRepositoryBaseUrl">This is the parameter to provide file repository base url</param>
        /// <param name="reportOption">This is the parameter to provide report option</param>
        /// <returns>it returns a collection of form section data model</returns>
        private CriticalLoadPathReportModelSection[] FillDeadlineAnchorAuxiliaryForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            List<CriticalLoadPathReportModelSection> sections = new List<CriticalLoadPathReportModelSection>();
            // Sections whose trimmed, upper-cased name is in
            // CriticalLoadPathReportUtils.ExceptionList produce no entry at all.
            foreach (FormSection section in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
            {
                // Section names match option names regardless of case and surrounding spaces; if
                // several options match, the first one wins.
                Options option = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();

                if (option == null)
                {
                    // A section with no matching option still adds an empty entry, so the section
                    // count and order match the form's sections.
                    sections.Add(new CriticalLoadPathReportModelSection());
                }
                else
                {
                    List<CriticalLoadPathReportModelMeasurement> criticalLoadPathMeasurements = new List<CriticalLoadPathReportModelMeasurement>();

                    // The field name is sentence-cased: "TORQUE VALUE" becomes "Torque value".
                    foreach (FormField fields in section.FormFields.Where(c => !customFieldNameList.Contains(c.Name.Trim().ToUpper())))
                    {
                        criticalLoadPathMeasurements.Add(new CriticalLoadPathReportModelMeasurement()
                        {
                            FieldName = char.ToUpper(fields.Name[0]) + fields.Name.ToLower().Substring(1),
                            FieldValue = fields.Value?.ToString(),
                            IsPassFail = fields.IsPassFail
                        });
                    }

                    // The appendix note is appended after the field rows.
                    if (section.Name.Trim().ToUpper().StartsWith("DEADLINE ANCHOR INSPECTION"))
                    {
                        criticalLoadPathMeasurements.Add(new CriticalLoadPathReportModelMeasurement()
                        {
                            FieldName = "\r\nNote: See Appendix L for Deadline Anchor drawings and torque charts.",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    }
                    // The MPI heading is inserted at index 0, so it comes before every field row;
                    // a name cannot start with both prefixes, so at most one extra row is added.
                    if (section.Name.Trim().ToUpper().StartsWith("DEADLINE ANCHOR MAGNETIC PARTICLE INSPECTION"))
                    {
                        criticalLoadPathMeasurements.Insert(0, new CriticalLoadPathReportModelMeasurement()
                        {
                            FieldName = "Magnetic Particle Inspection (MPI).\r\nDisassemble and MPI the deadline anchor and components",
                            FieldValue = string.Empty,
                            IsPassFail = false
                        });
                    }

                    // The image path uses the option's first tenant id, not the tenant the report
                    // is generated for.
                    string tenantId = option.TenantIds.First();

                    sections.Add(new CriticalLoadPathReportModelSection()
                    {
                        SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(option.OptionName.ToLower()),
                        CriticalLoadPathMeasurement = criticalLoadPathMeasurements.ToArray(),
                        ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, option.SectionImage, sasToken),
                        Description = option.Description
                    });
                }
            }
            // Entries keep the order of the form's sections, minus the excluded ones.
            return sections.ToArray();
        }
    }
}
