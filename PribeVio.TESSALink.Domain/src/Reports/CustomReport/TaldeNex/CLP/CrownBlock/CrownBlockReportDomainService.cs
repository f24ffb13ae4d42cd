/*
 * Builds the crown block report. Generate finds form templates from the custom report's titles,
 * searches forms with a 5000 cap, keeps the completed ones and passes them to the report engine
 * with the Word template. ConvertToReportData makes one report entry per distinct asset. The
 * entry's sections come from FillCrownBlockForm, which matches each form section to a report
 * option by trimmed upper-case name and turns its fields into measurement rows. One SAS token and
 * the file repository base URL are worked out once per report and passed down to build section
 * image URLs.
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
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.CrownBlock
{
    public class CrownBlockReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ICrownBlockReportDomainService
    {

        #region Properties and Constructor

        /// <summary>
        /// Name that Generate gives ReportDataSource.CreateNew for the report model.
        /// </summary>
        private const string dataSourceName = "CrownBlockReport";
        /// <summary>
        /// Key for the report options lookup in ConvertToReportData; the custom report itself is
        /// looked up in Generate by a code taken from the enum.
        /// </summary>
        private const string customReportCode = "crownBlock";
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly ApplicationOptions _applicationOptions;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;

        public CrownBlockReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService,
              IFormDomainService formDomainService,
              IFormTemplateDomainService formTemplateDomainService,
              ICustomReportDomainService customReportDomainService,
              ITenantPreferencesDomainService tenantPreferencesDomainService,
              IReportOptionsDomainService reportOptionsDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Read once here; FileRepositoryBaseUrl from it is used for every section image URL.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            // Each injected service is checked, and a missing one throws TESSALinkException
            // carrying the parameter name; applicationContext is used directly instead.
            _formDomainService = formDomainService ?? throw new TESSALinkException("formDomainService");
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException("formTemplateDomainService");
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException("customReportDomainService");
            _reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException("reportOptionsDomainService");
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException("tenantPreferencesDomainService");
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method converts the output of the form search to the basic data to populate the report.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="forms"></param>
        /// <returns>CriticalLoadPathReportModel</returns>
        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            // Preferences are loaded before the empty check, so a no-data report still carries the
            // page numbering settings.
            var preferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            var reportData = new CriticalLoadPathReportModel
            {
                ShowPageNumber = preferences.ShowReportPageNumber,
                ShowTotalPages = preferences.ShowReportTotalPages,
            };

            // Null or empty input returns early with NoDataFound, skipping the SAS token and the
            // options lookup.
            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }

            // One token is shared by every image URL in this report.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            var criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();
            var reportOption = await _reportOptionsDomainService.GetByReportId(customReportCode);

            // Without report options the model is returned with no CrownBlock array, and
            // NoDataFound is not set here.
            if (reportOption == null)
            {
                return reportData;
            }

            // Distinct keeps the order of first appearance, so forms for assets A, B, A give two
            // entries: A holding the sections of forms 1 and 3, then B with form 2.
            foreach (var assetId in forms.Select(c => c.Asset.Id).Distinct())
            {
                var formData = new CriticalLoadPathReportModelForm();

                // Each pass appends to CriticalLoadPathSection, so when an asset has several forms
                // the sections of all of them are kept in array order.
                foreach (var form in forms.Where(c => c.Asset.Id.Equals(assetId)))
                {
                    formData.CriticalLoadPathSection = (formData.CriticalLoadPathSection ?? Array.Empty<CriticalLoadPathReportModelSection>())
                        .Concat(FillCrownBlockForm(form.FormSections, sasToken,
                        _applicationOptions.FileRepositoryBaseUrl, reportOption)).ToArray();
                }

                // The serial number comes from the asset of the first form with this id.
                formData.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;

                criticalLoadPathFormList.Add(formData);
            }

            reportData.CrownBlock = criticalLoadPathFormList.ToArray();
            return reportData;
        }

        /// <summary>
        /// Custom method to Generate Crown Block Report.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="inputParameter"></param>
        /// <returns></returns>
        /// <exception cref="TESSALinkException"></exception>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Set before Report.Generate reads it at the end of this method.
            TemplateFileName = "CrownBlockReport.docx";

            // The custom report is found by the code mapped from the enum member; First throws if
            // the tenant has none.
            var customReport = await _customReportDomainService.GetByCode(tenantId,
                CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.CrownBlockReport));

            // Options are turned into a string and then parsed into CustomReportOptions.
            var options = JsonConvert.DeserializeObject<CustomReportOptions>(customReport.First().Options.ToString());

            // When titles are configured, the matching template ids overwrite
            // inputParameter.FormTemplateIds on the caller's object. Otherwise the ids already on
            // the input are used.
            if (options.ReportTitles != null && options.ReportTitles.Any())
            {
                // Titles are trimmed before the In match on reportTitle.
                var templateTitles = options.ReportTitles.Select(c => c.Trim()).ToArray();

                var criteria = SearchCriteria<FormTemplate>.CreateNew();
                criteria.AddItem("reportTitle", SearchCriteriaOperation.In, templateTitles);

                var formTemplates = await _formTemplateDomainService.Search(tenantId, criteria);

                inputParameter.FormTemplateIds = formTemplates.Select(c => c.Id).ToArray();
            }

            // The search asks for one more form than the limit. If 5001 come back, there are more
            // than 5000 matches, and an exception is thrown instead of building a report that is
            // cut short.
            int pageSizeLimit = 5000;

            SearchCriteria<Form> searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchCriteria.PageNumber = 1;
            searchCriteria.PageSize = pageSizeLimit + 1;

            var forms = await _formDomainService.Search(tenantId, searchCriteria);

            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // The status filter runs after the limit check, so the cap counts forms of every
            // status.
            var reportData = await ConvertToReportData(tenantId, forms.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).ToArray());

            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }

        private CriticalLoadPathReportModelSection[] FillCrownBlockForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            var criticalLoadPathSectionList = new List<CriticalLoadPathReportModelSection>();

            // Sections whose trimmed upper-case name is in ExceptionList produce nothing.
            foreach (var section in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
            {
                // The match to an option ignores case and surrounding spaces, and the first match
                // wins.
                var reportOptionSection = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();

                // An unmatched section still adds an empty section object rather than being
                // dropped.
                if (reportOptionSection == null)
                {
                    criticalLoadPathSectionList.Add(new CriticalLoadPathReportModelSection());
                    continue;
                }

                var crownBlockMeasurementList = new List<CriticalLoadPathReportModelMeasurement>();

                for (int i = 0; i < section.FormFields.Length; i++)
                {
                    var formField = section.FormFields[i];
                    bool isPassFail = formField.IsPassFail;
                    string? fieldValue = formField.Value?.ToString();
                    // Turns "BEARING CHECK" into "Bearing check"; an empty field name makes the
                    // indexing throw.
                    string fieldName = (char.ToUpper(formField.Name[0]) + formField.Name.ToLower().Substring(1));

                    // A field whose name contains DIAMETER is paired with the field right after
                    // it: the index is advanced so that following field supplies the value and is
                    // not emitted separately, and the row is forced to pass/fail. A DIAMETER field
                    // in last position has no partner and is added as a plain row.
                    if (formField.Name.ToUpper().Contains("DIAMETER") && i + 1 < section.FormFields.Length)
                    {
                        i++;
                        // For "SHEAVE DIAMETER A" followed by a field whose checked value is
                        // "Pass", the row reads "Sheave A - Pass".
                        fieldName = CrownBlockReportUtils.FillFieldName(formField.Name, CriticalLoadPathReportUtils.CheckValue(section.FormFields[i]));
                        fieldValue = CriticalLoadPathReportUtils.CheckValue(section.FormFields[i]);
                        isPassFail = true;
                    }

                    crownBlockMeasurementList.Add(new CriticalLoadPathReportModelMeasurement()
                    {
                        FieldName = fieldName,
                        FieldValue = fieldValue ?? string.Empty,
                        IsPassFail = isPassFail
                    });
                }

                // These checks match case exactly, unlike the upper-cased name matching above.
                if (section.Name.Contains("DIAMETER WEAR") || section.Name.Contains("DEADLINE AND FASTLINE"))
                {
                    CrownBlockReportUtils.AddInfoInMeansurement(crownBlockMeasurementList, 
                        (section.Name.Contains("DIAMETER WEAR")), 
                        (section.Name.Contains("DEADLINE AND FASTLINE")));
                }

                // The image path uses the option's first tenant id, not the report's tenant; an
                // empty TenantIds throws.
                var tenantId = reportOptionSection.TenantIds.First();

                criticalLoadPathSectionList.Add(new CriticalLoadPathReportModelSection()
                {
                    SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(reportOptionSection.OptionName.ToLower()),
                    CriticalLoadPathMeasurement = crownBlockMeasurementList.ToArray(),
                    ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, reportOptionSection.SectionImage, sasToken),
                    Description = reportOptionSection.Description
                });
            }

            return criticalLoadPathSectionList.ToArray();
        }

        #endregion
    }
}
