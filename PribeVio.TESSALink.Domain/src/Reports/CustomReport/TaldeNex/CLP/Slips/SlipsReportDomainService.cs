/*
 * Builds the slips critical-load-path report as a document. Generate narrows the form templates by
 * the tenant's configured report titles and searches forms, capped at 5000. It keeps only passed
 * or failed forms and passes them to ConvertToReportData. That method groups the forms by asset
 * and turns each form's sections into report sections through FillSlipsForm, which matches them to
 * the "slips" report options. The finished model is wrapped in a data source named SlipsReport and
 * rendered with the SlipsReport.docx template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Slips;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.CustomReports;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Slips
{
    public class SlipsReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ISlipsReportDomainService
    {
        /// <summary>
        /// Used as the report id when loading report options, which supply each section's title,
        /// image, description and model.
        /// </summary>
        private const string customReportCode = "slips";
        private const string dataSourceName = "SlipsReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;

        /// <summary>
        /// A field whose upper-cased name contains any of these fragments is paired with the field
        /// right after it, so "Dimension A left" matches "DIMENSION A".
        /// </summary>
        private readonly string[] customFieldNameList = { "DIMENSION A", "HINGE PIN DIAMETER", "BORE DIAMETER", "CENTERING CYLINDER", "CENTERING RAM HINGE HOLE DIAMETER", "TOP COVER HINGE HOLE", "TOP COVER HINGE PIN" };

        public SlipsReportDomainService(
            IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService,
            IFormDomainService formDomainService, IFormTemplateDomainService formTemplateDomainService, ICustomReportDomainService customReportDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService, IReportOptionsDomainService reportOptionsDomainService
        ) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Only FileRepositoryBaseUrl is read from these options, to build section image URLs.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException(nameof(reportOptionsDomainService));
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException(nameof(customReportDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
        }

        /// <summary>
        /// The page-number flags from tenant preferences are set before any other check, so they
        /// appear even on an empty report.
        /// </summary>
        public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            // Apply TenantPreferences
            ITenantPreferences preferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // Initialize ReportData
            CriticalLoadPathReportModel reportData = new()
            {
                ShowPageNumber = preferences.ShowReportPageNumber,
                ShowTotalPages = preferences.ShowReportTotalPages
            };
            // Check if there are any forms
            if (forms == null || forms.Length == 0)
            {
                // An empty or null input is the only case that marks NoDataFound; a missing report
                // option further down returns without it.
                reportData.NoDataFound = true;
                return reportData;
            }

            IForm[] formsOrdered = forms;
            // Ordering is skipped for a single form, which is already in its only possible order.
            if (forms.Count() > 1)
                formsOrdered = CriticalLoadPathReportUtils.OrderByForm(forms, CriticalLoadPathReportType.SlipsReport);

            // One SAS token is generated per report and shared by every section image URL.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            var criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();
            var reportOption = await _reportOptionsDomainService.GetByReportId(customReportCode);
            if (reportOption == null)
            {
                // Without a "slips" report option there is no way to title sections, so the report
                // is returned with no Slips at all.
                return reportData;
            }

            // Assets appear in the order of their first form in the ordered list, so forms for
            // assets A, B, A give two groups: A with two forms, then B.
            foreach (var assetId in formsOrdered?.Select(c => c.Asset.Id).Distinct())
            {
                var criticalLoadPathForm = new CriticalLoadPathReportModelForm();
                var sectionList = new List<CriticalLoadPathReportModelSection>();
                foreach (IForm form in formsOrdered.Where(c => c.Asset.Id.Equals(assetId)))
                {
                    // Sections from all forms of the same asset are concatenated into one flat
                    // list in form order.
                    sectionList.AddRange(FillSlipsForm(form.FormSections, sasToken, _applicationOptions.FileRepositoryBaseUrl, reportOption).ToArray());
                }

                criticalLoadPathForm.CriticalLoadPathSection = sectionList.ToArray();
                // The serial number comes from the first form of this asset in the original input;
                // any form of the asset carries the same asset.
                criticalLoadPathForm.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;
                criticalLoadPathFormList.Add(criticalLoadPathForm);
            }

            reportData.Slips = criticalLoadPathFormList.ToArray();
            return reportData;
        }

        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            this.TemplateFileName = "SlipsReport.docx";
            string enumeratedEntry = CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.SlipsReport);

            // The first custom report matching the slips code supplies the options, which are
            // serialized and read back as CustomReportOptions.
            CustomReportOptions customReportOptions = JsonConvert.DeserializeObject<CustomReportOptions>((await _customReportDomainService.GetByCode(tenantId: tenantId, enumeratedEntry)).First().Options.ToString());

            // With no titles configured, the caller's FormTemplateIds are left as they were.
            if (customReportOptions.ReportTitles != null && customReportOptions.ReportTitles.Any())
            {
                var reportTitles = customReportOptions.ReportTitles.Select(c => c.Trim()).ToArray();

                var criteria = SearchCriteria<FormTemplate>.CreateNew();
                criteria.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
                // Titles are trimmed before the In search, and the matching template ids replace
                // whatever the input held.
                var formTemplates = await _formTemplateDomainService.Search(tenantId, criteria, true);
                inputParameter.FormTemplateIds = formTemplates.Select(c => c.Id).ToArray();
            }

            //Limit the size of raw data for an instance of this report in order to protect the memory resources of the application server instance
            int pageSizeLimit = 5000;
            var searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchCriteria.PageNumber = 1;
            // Asking for one more than the limit shows an overflow in a single page: 5001 results
            // means there are more than 5000.
            searchCriteria.PageSize = pageSizeLimit + 1;
            IForm[] forms = await _formDomainService.Search(tenantId, searchCriteria, true, false);
            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException($"This report contains more than {pageSizeLimit} forms, please refine your search and try again.");
            }

            // Status filtering happens after the limit check, so the 5000 cap counts forms of
            // every status.
            var reportData = await ConvertToReportData(tenantId, forms.Where(c => c.Status is FormStatus.Fail or FormStatus.Pass).ToArray());
            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            // The template name set above and the SlipsReport data source are handed to the shared
            // report renderer.
            return await this.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }


        private CriticalLoadPathReportModelSection[] FillSlipsForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            var sectionList = new List<CriticalLoadPathReportModelSection>();
            // Sections whose trimmed, upper-cased name is in the shared exception list produce no
            // output at all.
            foreach (FormSection section in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
            {
                // Section and option names are compared trimmed and upper-cased, so "Top Cover "
                // matches "TOP COVER".
                var reportSectionInfo = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();
                if (reportSectionInfo == null)
                {
                    // An unmatched section still adds an empty section, keeping one entry for
                    // every section that passed the exception filter.
                    sectionList.Add(new CriticalLoadPathReportModelSection());
                    continue;
                }

                var measurementList = new List<CriticalLoadPathReportModelMeasurement>();
                for (int i = 0; i < section.FormFields.Length; i++)
                {
                    FormField field = section.FormFields[i];

                    bool isPassFail = field.IsPassFail;
                    string fieldValue = (field.Value)?.ToString();
                    // Names are shown with only the first letter capitalized, so "HINGE PIN"
                    // becomes "Hinge pin".
                    string fieldName = string.Concat(char.ToUpper(field.Name[0]).ToString(), field.Name.ToLower().Substring(1));
                    if (i + 1 < section.FormFields.Length && customFieldNameList.Any(fieldName.ToUpper().Contains))
                    {
                        // Consumes the following field as this measurement's partner, so the loop
                        // skips it. A matching field that is the last one in the section has no
                        // partner and takes the plain path below.
                        i++;
                        // The paired builder receives the raw field name and value plus the
                        // partner field, not the normalized name computed above.
                        measurementList.Add(SlipsReportUtils.FillFieldNameTopDriveCustomFieldName(field.Name, (field.Value)?.ToString(), section.FormFields[i]));
                    }
                    else
                    {
                        // A null field value is reported as an empty string so the template never
                        // sees null.
                        measurementList.Add(new CriticalLoadPathReportModelMeasurement
                        {
                            FieldName = fieldName,
                            FieldValue = fieldValue ?? string.Empty,
                            IsPassFail = isPassFail
                        });
                    }
                }

                // Extra info rows are appended after all field measurements of the section.
                if (section.Name.Trim().ToUpper().Equals("STATIONARY HINGE PIN WEAR") || section.Name.Trim().ToUpper().Equals("REMOVABLE HINGE PIN WEAR"))
                {
                    SlipsReportUtils.AddInfoSlipsStationary(measurementList);
                }

                // "CENTERING RAM HINGE HOLES WEAR INSPECTION" matches here and in the next check,
                // so it gets the centering cylinder rows followed by the centering ram rows.
                if (section.Name.Trim().ToUpper().Equals("CENTERING CYLINDER HINGE HOLE WEAR INSPECTION") || section.Name.Trim().ToUpper().Equals("CENTERING RAM HINGE HOLES WEAR INSPECTION"))
                {
                    SlipsReportUtils.AddInfoSlipsCenteringCylinder(measurementList);
                }

                if (section.Name.Trim().ToUpper().Equals("CENTERING RAM HINGE HOLES WEAR INSPECTION"))
                {
                    SlipsReportUtils.AddInfoSlipsCenteringRam(measurementList);
                }

                // A prefix match lets section names with extra trailing text still get the top
                // cover rows.
                if (section.Name.Trim().ToUpper().StartsWith("TOP COVER HINGES WEAR TOP COVER HINGE HOLE"))
                {
                    SlipsReportUtils.AddInfoSlipsTopCover(measurementList);
                }

                // The section image is looked up under the first tenant id listed on the report
                // option.
                var tenantId = reportSectionInfo.TenantIds.First();
                sectionList.Add(new CriticalLoadPathReportModelSection
                {
                    SectionName = reportSectionInfo.SectionName,
                    CriticalLoadPathMeasurement = measurementList.ToArray(),
                    ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, tenantId, reportSectionInfo.SectionImage, sasToken),
                    Description = reportSectionInfo.Description,
                    SectionModel = reportSectionInfo.SectionModel
                });
            }

            return sectionList.ToArray();
        }
    }
}
