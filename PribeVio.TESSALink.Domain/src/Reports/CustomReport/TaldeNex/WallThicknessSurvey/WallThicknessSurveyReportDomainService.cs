/*
 * Builds the wall thickness survey report by turning completed forms into a report model and
 * rendering it through a Word template. Generate fetches at most one page of forms, rejects
 * results over the limit, filters by status and passes the rest to ConvertToReportData, which
 * fills report-wide fields (logos, page settings, date range, comments, location, diagram,
 * inspector). That method then groups forms by customer, PO, job and the Vessel, Structure and
 * Equipment header fields; each group becomes one report form with one entry per asset and
 * numbered measurement points. Measurement values pass through CheckValueOfFields before
 * CheckIfSectionIsValid decides whether a point is kept.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.WallThicknessSurvey;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.TenantPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.WallThicknessSurvey
{
    public class WallThicknessSurveyReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IWallThicknessSurveyReportDomainService
    {
        private readonly ApplicationOptions _applicationOptions;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        private int TimeZoneOffset;

        // Data source naming constant. Use this when writing data source
        // in template and while loading to generate report.
        private const string dataSourceName = "WallThicknessSurveyReport";

        /// <summary>
        /// Every injected service except applicationContext is null-checked and throws
        /// TESSALinkException with the parameter name; fileDomainService is also handed to the base
        /// class.
        /// </summary>
        public WallThicknessSurveyReportDomainService(IApplicationContext applicationContext, IReport report,
            IFormDomainService formDomainService, IFileDomainService fileDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService,
            IThemeDomainService themeDomainService, IUserPreferencesDomainService userPreferencesDomainService, ICurrentUser currentUser)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Note: you can override file name set by base class here.
            TemplateFileName = "WallThicknessSurveyReport.docx";

            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            // Options are read once here; their FileRepositoryBaseUrl is the root of every image
            // URL built in ConvertToReportData.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
        }

        /// <summary>
        /// Can be called on its own, without Generate; with null or empty forms it returns a model
        /// holding only logos and page settings.
        /// </summary>
        public async Task<WallThicknessSurveyReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId)
        {
            // Create a new data object.
            WallThicknessSurveyReportModel reportData = new WallThicknessSurveyReportModel();

            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            // One SAS token is shared by every image URL in this report: logos, diagram and
            // signature.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            // The user's date format preference is resolved with "MM/dd/yyyy" passed as the
            // fallback, and that format is used for every date range.
            string userDateFormat = SafetyReportUtils.GetDateFormatPreference((await _userPreferencesDomainService.GetPreferences()).DateFormatPreference, "MM/dd/yyyy");
            // With no matching template, or no default, reportTemplate is null and the report has
            // no logos.
            ReportTemplate reportTemplate = !string.IsNullOrEmpty(reportTemplateId) ? 
                                            theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) : 
                                            theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            // When a template is found, both its header and footer logo objects must be present,
            // because InternalName is read from them directly.
            reportData.HeaderImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken) : null;
            reportData.FooterImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken) : null;
            reportData.ShowPageNumber = tenantPreferences.ShowReportPageNumber;
            reportData.ShowTotalPages = tenantPreferences.ShowReportTotalPages;

            // Returning here leaves Location, Inspector details, Comments and the form list unset.
            if (forms == null || forms.Length == 0)
                return reportData;

            List<WallThicknessSurveyReportModelAsset> listOfAssets;
            List<WallThicknessSurveyReportModelMeasurementsSection> listOfMeasurementsSection;

            List<WallThicknessSurveyReportModelForm> reportModelFormObject = new List<WallThicknessSurveyReportModelForm>();

            // In descending order a null completed date sorts last, so the latest date is null
            // only when every form lacks one.
            DateTime? latestDate = forms.OrderByDescending(x => x.CompletedDate).Select(x => x.CompletedDate).FirstOrDefault();
            // In ascending order a null completed date sorts first, so if any form has none the
            // range falls back to starting at the latest date.
            DateTime? earliestDate = forms.OrderBy(x => x.CompletedDate).Select(x => x.CompletedDate).FirstOrDefault() ?? latestDate;
            reportData.Inspector.Date = earliestDate.Value.ToString(userDateFormat) + " - " + latestDate.Value.ToString(userDateFormat);
            // Takes the first non-null Comments value, scanning forms in order and looking only in
            // each form's first section whose name contains "Header Section".
            reportData.Comments = forms.Select(x => x.FormSections.Where(y => y.Name.Contains("Header Section")).Select(b => b.FormFields.Where(c => c.Name.Equals("Comments") && c.Value != null).Select(t => t.Value?.ToString()).FirstOrDefault()).FirstOrDefault()).Where(c => c != null).FirstOrDefault();

            // The check returns true when forms span more than one location id; the model is then
            // flagged invalid, but it keeps the header, page, date and comment values set above.
            if (CheckUniqueLocation(forms))
            {
                reportData.ReportIsNotValid = true;
                reportData.ErrorMessage = "Could not generate report: " + Environment.NewLine + " There is more than one 'Location' in the report.";
                return reportData;
            }

            // With a single location, the first form's location name stands for the whole report.
            reportData.Location = forms.Select(x => x.Asset.Location)?.FirstOrDefault()?.Name;

            // Only the first attachment of the first form that has any is used as the diagram;
            // with none, Diagram is an empty string.
            Attachment attachment = forms.Where(x => x.Attachments != null && x.Attachments.Length > 0).Select(x => x.Attachments.FirstOrDefault()).FirstOrDefault();
            reportData.AttachDiagram.Diagram = attachment != null && attachment.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, attachment.InternalName, sasToken) : string.Empty;

            // One entry per form, which is null when that form has no section whose name contains
            // "Inspector".
            IEnumerable<FormSection> signatureData = forms.Select(x => x.FormSections.Where(y => y.Name.Contains("Inspector")).FirstOrDefault());

            // Inspector details are filled only when every inspector section yields the same Name
            // value; for example names "A" and "A" give a count of 1 and are used, "A" and "B"
            // give 2 and are skipped, and no inspector sections give 0.
            if (signatureData.Where(c => c != null).Select(c => c.FormFields.Where(v => v.Name.Equals("Name"))).Select(f => f.Select(c => c.Value).FirstOrDefault()).Distinct().Count() == 1)
            {
                // The signature comes from the first field whose name contains "Signature" in the
                // first non-null inspector section.
                var updatedFormSection = signatureData.Where(c => c != null).Select(x => x.FormFields.FirstOrDefault(y => y.Name.Contains("Signature")).Signature).FirstOrDefault();

                reportData.Inspector.Name = signatureData.Where(c => c != null).Select(x => x.FormFields.FirstOrDefault(y => y.Name.Contains("Name")).Value?.ToString()).FirstOrDefault();
                reportData.Inspector.Signature = updatedFormSection != null && updatedFormSection.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, updatedFormSection.InternalName, sasToken) : string.Empty;
            }

            // Sorting before GroupBy matters because groups come out in the order of their first
            // element, so report forms follow customer, PO and job order; the anonymous key
            // compares all six members by value.
            foreach (var groupedData in forms.OrderBy(t => t.Asset.Owner.Name).ThenBy(j => j.CustPO).ThenBy(j => j.Order).GroupBy(x => new { Customer = x.Asset.Owner.Name, PO = x.CustPO, Job = x.Order,
                Vessel = x.FormSections.Where(v => v.Name.Equals("Header Section")).Select(y => y.FormFields.Where(c => c.Name.Equals("Vessel")).Select(b => b.Value).FirstOrDefault()).FirstOrDefault(), 
                Structure = x.FormSections.Where(v => v.Name.Equals("Header Section")).Select(y => y.FormFields.Where(c => c.Name.Equals("Structure")).Select(b => b.Value).FirstOrDefault()).FirstOrDefault(), 
                Equipment = x.FormSections.Where(v => v.Name.Equals("Header Section")).Select(y => y.FormFields.Where(c => c.Name.Equals("Equipment")).Select(b => b.Value).FirstOrDefault()).FirstOrDefault() }).Select(x => new { x.Key, Forms = x}))
            {
                listOfAssets = new List<WallThicknessSurveyReportModelAsset>();

                WallThicknessSurveyReportModelForm reportForm = new WallThicknessSurveyReportModelForm();

                // Keeps one form per asset id, the first in the group's sorted order, so later
                // forms for the same asset in this group are not read.
                var listassets = groupedData.Forms.GroupBy(x => x.Asset.Id).Select(x => x.First());

                reportForm.Customer = groupedData.Key.Customer;
                reportForm.PoNumber = groupedData.Key.PO;
                reportForm.JobNo = groupedData.Key.Job;
                // Each group gets its own date range using the same null-date rules as the
                // report-wide range.
                latestDate = groupedData.Forms.OrderByDescending(x => x.CompletedDate).Select(x => x.CompletedDate).First();
                earliestDate = groupedData.Forms.OrderBy(x => x.CompletedDate).Select(x => x.CompletedDate).First() ?? latestDate;
                reportForm.Date = earliestDate.Value.ToString(userDateFormat) + " - " + latestDate.Value.ToString(userDateFormat);

                foreach (IForm item in listassets)
                {
                    WallThicknessSurveyReportModelAsset modelAsset = new WallThicknessSurveyReportModelAsset();
                    listOfMeasurementsSection = new List<WallThicknessSurveyReportModelMeasurementsSection>();

                    modelAsset.AssetName = item.Asset.SerialNumber;
                    // Set on every asset pass, so the report form ends up with the name of the
                    // last asset's form.
                    reportForm.InspectionType = item.Name;
                    // Point numbers restart at 1 for each asset and count only sections that pass
                    // the validity check.
                    int pointNumber = 1;

                    foreach (var section in item.FormSections)
                    {
                        if(section.Name.Contains("Header Section"))
                        {
                            // Each named field must exist in the section, since the FirstOrDefault
                            // result is dereferenced directly; later assets overwrite these header
                            // values.
                            reportForm.HeaderSection.Vessel = section.FormFields.FirstOrDefault(x => x.Name.Contains("Vessel")).Value?.ToString();
                            reportForm.HeaderSection.Structure = section.FormFields.FirstOrDefault(x => x.Name.Contains("Structure")).Value?.ToString();
                            reportForm.HeaderSection.equipmentUsed = section.FormFields.FirstOrDefault(x => x.Name.Contains("Equipment Used")).Value?.ToString();
                        }

                        if (section.Name.Contains("Measurements Section"))
                        {
                            // Each value comes from the first field in section order whose name
                            // contains the given text, then empty or whitespace values become
                            // "N/A".
                            WallThicknessSurveyReportModelMeasurementsSection measurementsSection = new WallThicknessSurveyReportModelMeasurementsSection
                            {
                                AverageReading = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("Average Reading")).Value),
                                DNVRuleAllowable = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("DNV Rule Allowable")).Value),
                                MeasuredThickness12 = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("12 o clock")).Value),
                                MeasuredThickness3 = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("3 o clock")).Value),
                                MeasuredThickness6 = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("6 o clock")).Value),
                                MeasuredThickness9 = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("9 o clock")).Value),
                                MinimumAllowance = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("Minimum Allowance")).Value),
                                NominalThickness = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("Nominal Thickness")).Value),
                                OD = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("O/D")).Value),
                                PipeSch = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("Pipe Sch")).Value),
                                Ref = CheckValueOfFields(section.FormFields.FirstOrDefault(x => x.Name.Contains("Ref")).Value),
                            };

                            // A section whose values are all "N/A" is dropped without using a
                            // number; for example, if section 1 is blank and section 2 has a
                            // reading, section 2 becomes point 1.
                            if (CheckIfSectionIsValid(measurementsSection))
                            {
                                measurementsSection.PointNo = pointNumber.ToString();
                                listOfMeasurementsSection.Add(measurementsSection);
                                pointNumber++;
                            }
                        }

                        // Reassigned after every section, so once the loop ends it holds all kept
                        // points; an asset form with no sections leaves it unassigned.
                        modelAsset.MeasurementsSection = listOfMeasurementsSection.ToArray();
                    }

                    listOfAssets.Add(modelAsset);
                }

                reportForm.Assets = listOfAssets.ToArray();

                reportModelFormObject.Add(reportForm);
            }

            // Only the final report form is marked as the last page.
            if (reportModelFormObject.Any())
                reportModelFormObject.Last().LastPage = true;

            reportData.WallThicknessSurveyReportModelForm = reportModelFormObject.ToArray();

            return reportData;
        }

        /// <summary>
        /// Runs the whole report: search, size check, status filter, model conversion and rendering
        /// by the template engine.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            TimeZoneOffset = inputParameter.TimeZoneOffset;
       
            int pageSizeLimit = 5000;

            SearchCriteria<Form> criteria = SafetyReportUtils.BuildSearchExpression(inputParameter);

            // Overwrite criteria with actual page size and with offset for pageSize + 1
            criteria.PageNumber = 1;
            // Asking for one more than the limit shows an oversized result without counting it in
            // full: 5001 forms throw, 5000 proceed.
            criteria.PageSize = pageSizeLimit + 1;

            var forms = await _formDomainService.Search(tenantId, criteria, true, inputParameter.SearchAssetCurrentState);

            // Counted before the status filter, so forms that are not Submitted, Approved or
            // Closed still count toward the limit.
            if (forms.Length > pageSizeLimit)
            {
                // The number in this message repeats pageSizeLimit, so both must change together.
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // Only forms in the listed statuses reach the model; the rest were fetched only for
            // the size check.
            WallThicknessSurveyReportModel data = await ConvertToReportData(tenantId, forms.Where(x => x.Status == FormStatus.Completed
            || x.Status == FormStatus.Pass || x.Status == FormStatus.Completed).ToArray(), inputParameter.ReportTemplateId);
            // The data source name must match the one written in the
            // WallThicknessSurveyReport.docx template, or the template finds no data.
            ReportDataSource dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, data);

            // Generate the report
            byte[] report = await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, dataSource);

            // Return the report contents
            return report;
        }

        /// <summary>
        /// Uses reflection over every public string property, so any string property added to the
        /// measurement model joins this check automatically and must hold a non-null value by then.
        /// </summary>
        private bool CheckIfSectionIsValid(WallThicknessSurveyReportModelMeasurementsSection measurementsSection)
        {
            var flag = false;
            // PointNo is excluded because it is assigned only after a section passes this check.
            foreach (PropertyInfo property in measurementsSection.GetType().GetProperties().Where(x => !x.Name.Equals("PointNo") && x.PropertyType == typeof(string)))
            {
                var currentProperty = property.GetValue(measurementsSection, null);
                // Returns true at the first value that is not "N/A"; a section whose values are
                // all "N/A" returns false.
                if (!currentProperty.Equals("N/A"))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        private bool CheckUniqueLocation(IForm[] forms)
        {
            // Returns true when there is more than one distinct location id; for example ids L1
            // and L1 give 1 and return false, while L1 and L2 return true.
            return forms.Select(x => x.Asset.Location.Id).Distinct().Count() > 1;
        }

        private string CheckValueOfFields(object value)
        {
            // This method ignores the field that has an empty value, or only whitespaces 
            // and changes the value to N/A.

            if (value == null || value.ToString().Trim() == string.Empty)
            {
                return "N/A";
            }
            else
            {
                // Non-empty values come back trimmed, so "  7.2 " becomes "7.2"; non-string values
                // go through their ToString first.
                return value.ToString().Trim();
            }
        }
    }
}
