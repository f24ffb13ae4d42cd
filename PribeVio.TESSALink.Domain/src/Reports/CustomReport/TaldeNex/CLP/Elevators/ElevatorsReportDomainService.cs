/*
 * Builds the elevator inspection report. Generate loads the tenant's custom-report options for the
 * elevators type and narrows the form search to templates whose report title matches. It then
 * fetches up to 5000 forms and passes the completed ones to ConvertToReportData before rendering
 * the "ElevatorsReport.docx" template. ConvertToReportData groups the forms by asset and asks
 * FillElevatorsForm for each form's sections. FillElevatorsForm matches each section to a report
 * option by trimmed, case-insensitive name and turns its fields into measurement rows, using
 * hard-coded field-name rules to decide which fields act as headers, are dropped, or borrow the
 * next field's value. One SAS token and the file repository base URL are shared by every section
 * image URL in a report.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Elevators;

/// <summary>
/// Domain service for generating the Elevators report.
/// </summary>
/// <seealso cref="PribeVio.Ignite.Jobs.Reporting.ReportDomainService{ISafetyReportInputParameters}" /> <seealso cref="IElevatorsReportDomainService" />
public class ElevatorsReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IElevatorsReportDomainService
{
    /// <summary>
    /// The custom report code.
    /// </summary>
    private const string customReportCode = "elevators";

    /// <summary>
    /// The data source name.
    /// </summary>
    private const string dataSourceName = "ElevatorsReport";

    /// <summary>
    /// Supplies FileRepositoryBaseUrl, which ConvertToReportData passes to FillElevatorsForm to
    /// build section image URLs.
    /// </summary>
    private readonly ApplicationOptions _applicationOptions;

    /// <summary>
    /// Used by Generate to load the tenant's elevators custom report, whose Options JSON holds the
    /// report titles that select form templates.
    /// </summary>
    private readonly ICustomReportDomainService _customReportDomainService;

    /// <summary>
    /// Used by Generate to fetch the forms for the report, with nested data included.
    /// </summary>
    private readonly IFormDomainService _formDomainService;

    /// <summary>
    /// Used by Generate to turn configured report titles into form template ids.
    /// </summary>
    private readonly IFormTemplateDomainService _formTemplateDomainService;

    /// <summary>
    /// Used by ConvertToReportData to load the option mapping stored under the "elevators" code.
    /// </summary>
    private readonly IReportOptionsDomainService _reportOptionsDomainService;

    /// <summary>
    /// Used by ConvertToReportData to read the tenant's page-number and total-pages settings.
    /// </summary>
    private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ElevatorsReportDomainService" /> class.
    /// </summary>
    /// <param name="applicationContext">The application context.</param>
    /// <param name="report">The report.</param>
    /// <param name="currentUser">The current user.</param>
    /// <param name="fileDomainService">The file domain service.</param>
    /// <param name="formDomainService">formDomainService.</param>
    /// <param name="formTemplateDomainService">formTemplateDomainService.</param>
    /// <param name="customReportDomainService">customReportDomainService.</param>
    /// <param name="tenantPreferencesDomainService">tenantPreferencesDomainService.</param>
    /// <param name="reportOptionsDomainService">reportOptionsDomainService.</param>
    /// <exception cref="TESSALinkException">Exception.</exception>
    public ElevatorsReportDomainService(IApplicationContext applicationContext,
        IReport report,
        ICurrentUser currentUser,
        IFileDomainService fileDomainService,
        IFormDomainService formDomainService,
        IFormTemplateDomainService formTemplateDomainService,
        ICustomReportDomainService customReportDomainService,
        ITenantPreferencesDomainService tenantPreferencesDomainService,
        IReportOptionsDomainService reportOptionsDomainService)
        : base(applicationContext, report, fileDomainService, currentUser)
    {
        // Unlike the services below, this value gets no explicit null check before use.
        this._applicationOptions = applicationContext.ApplicationOptions.Value;
        // A missing dependency stops construction with a TESSALinkException whose message is only
        // the parameter name, so the problem shows up here and not on first use.
        this._formDomainService = formDomainService ?? throw new TESSALinkException($"{nameof(formDomainService)}");
        this._reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException($"{nameof(reportOptionsDomainService)}");
        this._formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException($"{nameof(formTemplateDomainService)}");
        this._customReportDomainService = customReportDomainService ?? throw new TESSALinkException($"{nameof(customReportDomainService)}");
        this._tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException($"{nameof(tenantPreferencesDomainService)}");
    }

    /// <summary>
    /// Fills Elevator Inspection Report Form.
    /// </summary>
    /// <param name="tenantId">tenantId.</param>
    /// <param name="forms">Collection of TESSALink forms.</param>
    /// <returns>Reports Data Model.</returns>
    public async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
    {
        // Preferences are read before the empty-input check, so even a no-data report carries the
        // page-numbering flags.
        var tenantPreferences = await this._tenantPreferencesDomainService.GetByTenant(tenantId);

        var reportData = new CriticalLoadPathReportModel() { ShowPageNumber = tenantPreferences.ShowReportPageNumber, ShowTotalPages = tenantPreferences.ShowReportTotalPages };

        // Null or empty input returns a model flagged NoDataFound and leaves Elevators unset.
        if (forms == null || forms.Length == 0)
        {
            reportData.NoDataFound = true;
            return reportData;
        }

        var formsOrdered = forms;

        // Ordering is only applied when there is more than one form. A single form is used as it
        // came.
        if (forms.Count() > 1)
        {
            formsOrdered = CriticalLoadPathReportUtils.OrderByForm(forms, CriticalLoadPathReportType.ElevatorsReport);
        }

        // One SAS token is generated per report and reused for every section image URL built
        // below.
        var sasToken = this.UnitOfWork.GetFileRepository<File>().GenerateSasToken();
        var criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();

        // If no option mapping exists for the "elevators" code, the model comes back without
        // Elevators and without the NoDataFound flag, so the forms are not rendered at all.
        var reportOption = await this._reportOptionsDomainService.GetByReportId(customReportCode);
        if (reportOption == null)
        {
            return reportData;
        }

        // Distinct keeps asset ids in order of first appearance, and each id becomes one output
        // group. For example, forms ordered A1, B1, A2 give a group for A holding the sections of
        // A1 then A2, followed by a group for B.
        var assetIdList = formsOrdered.Select(c => c.Asset.Id).Distinct();
        foreach (var assetId in assetIdList)
        {
            var criticalLoadPathForm = new CriticalLoadPathReportModelForm();
            var criticalLoadPathSections = new List<CriticalLoadPathReportModelSection>();
            foreach (var form in formsOrdered.Where(c => c.Asset.Id.Equals(assetId)))
            {
                // Each form's sections are converted separately and appended, so a group's
                // sections follow the order of its forms.
                criticalLoadPathSections.AddRange(this.FillElevatorsForm(form.FormSections, sasToken, this._applicationOptions.FileRepositoryBaseUrl, reportOption).ToList());
            }

            criticalLoadPathForm.CriticalLoadPathSection = criticalLoadPathSections.ToArray();
            // The group's SerialNumber is the asset Number of the first form with this asset id,
            // searched in the unordered input array.
            criticalLoadPathForm.SerialNumber = forms.Where(c => c.Asset.Id.Equals(assetId)).Select(c => c.Asset).First().Number;

            criticalLoadPathFormList.Add(criticalLoadPathForm);
        }

        // Elevators is only assigned on this path, after a report option was found.
        reportData.Elevators = criticalLoadPathFormList.ToArray();

        return reportData;
    }

    /// <inheritdoc />
    public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
    {
        // Set before rendering because Report.Generate receives it as the template to fill.
        this.TemplateFileName = "ElevatorsReport.docx";

        // The elevators enum member is mapped to a custom report code. First() throws if the
        // tenant has no such custom report. Its Options value is turned back into a string and
        // deserialized into CustomReportOptions.
        var customReportOptions = JsonConvert.DeserializeObject<CustomReportOptions>(
            (await this._customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.ElevatorsReport)))
                .First()
                .Options
                .ToString());

        SearchCriteria<Form> searchDefinition = null;
        IForm[] formsByTenantId = null;

        // When titles are configured, the template search replaces any FormTemplateIds the caller
        // supplied. The titles are trimmed and matched with an In criterion.
        if (customReportOptions.ReportTitles != null && customReportOptions.ReportTitles.Any())
        {
            // Convert to array after trimming.
            var templatesReportTitles = customReportOptions.ReportTitles.Select(c => c.Trim()).ToArray();
            var searchCriteriaTemplate = SearchCriteria<FormTemplate>.CreateNew();
            searchCriteriaTemplate.AddItem("reportTitle", SearchCriteriaOperation.In, templatesReportTitles);

            var templates = await this._formTemplateDomainService.Search(tenantId, searchCriteriaTemplate, true);
            inputParameter.FormTemplateIds = templates.Select(c => c.Id).ToArray();
        }

        // Asking for one more row than the limit detects overflow. If 5001 forms come back, there
        // are more than 5000 matches, and the report is refused rather than built from a truncated
        // list.
        var pageSizeLimit = 5000;
        searchDefinition = SafetyReportUtils.BuildSearchExpression(inputParameter);
        searchDefinition.PageNumber = 1;
        searchDefinition.PageSize = pageSizeLimit + 1;

        // The search is built from the input parameters, including any template ids set above, and
        // always reads only the first page.
        formsByTenantId = await this._formDomainService.Search(tenantId, searchDefinition, recursive: true);
        if (formsByTenantId.Length > pageSizeLimit)
        {
            throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
        }

        // Only forms with Completed status reach the report model.
        var data = await this.ConvertToReportData(tenantId, formsByTenantId.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).ToArray());

        // The input parameters and the model are wrapped under the ElevatorsReport data source
        // name for the template engine.
        var dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, data);

        return await this.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, dataSource);
    }

    /// <summary>
    /// Fills the elevator measurement sections and form fields for Elevators form.
    /// </summary>
    /// <param name="formSections">Collection of form sections.</param>
    /// <param name="sasToken">Sas token.</param>
    /// <param name="fileRepositoryBaseUrl">File repository base url.</param>
    /// <param name="reportOption">Report options details with the custom report mapping.</param>
    /// <returns>Elevator form section report model.</returns>
    private CriticalLoadPathReportModelSection[] FillElevatorsForm(
        FormSection[] formSections,
        string sasToken,
        string fileRepositoryBaseUrl,
        ReportOption reportOption)
    {
        // Set from the matched option's first tenant id before each section is appended. It
        // selects whose storage the section image URL points to, not the report's tenant.
        var bushingTenantId = string.Empty;
        var criticalLoadPathSections = new List<CriticalLoadPathReportModelSection>();

        // Iterate through all sections of the form.
        foreach (var section in formSections.Where(c => !CriticalLoadPathReportUtils.ExceptionList.Contains(c.Name.Trim().ToUpper())))
        {
            // Marks that this section has already been split at a header field, so the MPI header
            // rule below stops consuming its next field.
            bool isPrevSec = false;
            // When several options share this name, FirstOrDefault picks the first one, and the
            // split logic below later switches to the last.
            var option = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).FirstOrDefault();
            if (option == null)
            {
                // An unmatched section still adds an empty section model, so it keeps a
                // placeholder in the output.
                criticalLoadPathSections.Add(new CriticalLoadPathReportModelSection());
                continue;
            }

            var measurements = new List<CriticalLoadPathReportModelMeasurement>();

            // Iterating through all fields of a section.
            for (int i = 0; i < section.FormFields.Length; i++)
            {
                var field = section.FormFields[i];
                var fieldIsPassFail = field.IsPassFail;
                // The value is captured before any index advance, so the branches that reuse it
                // report the current field.
                var fieldValue = field.Value?.ToString();

                // Combine the first character to a upper letter with rest as lower case string.
                var fieldName = field.Name[0].ToString().ToUpper() + field.Name.ToLower().Substring(1);

                // Reaching one of these four fields closes the rows gathered so far as a separate
                // output section, using the first matching option and its description. The list is
                // then reset and the option switches to the last one with the same name, so the
                // header field and the rest of the section go into a second output section.
                if (fieldName.ToUpper().StartsWith("CHECK THAT THE LOWER DOOR HINGE MAKES CONTACT WITH THE LOWER BODY HINGE (USE 0.006\" FEELER GAUGE)") ||
                    fieldName.ToUpper().StartsWith("CHECK THAT THE LATCH LOCK HOOK HAS A MINIMUM CLEARANCE OF 1/8\" AT THE BOTTOM IN THE DOOR LUG CAVITY (INCHES) - FIGURE 3") ||
                    fieldName.ToUpper().StartsWith("CHECK IF DISTANCE BETWEEN BODY AND DOOR IS WITHIN 1/32\" AND 1/16\" (INCHES)") ||
                    fieldName.ToUpper().StartsWith("CHECK IF THE CLEARANCES BETWEEN THE LATCH DOOR AND LUG ARE 1/8\" MINIMUM (ELEVATOR WEDGE, FIGURE 3) (FOR HYT, CLEARANCE HAS TO BE 1/4\") (INCHES)"))
                {
                    ElevatorsReportUtils.FillSectionNameCustom(measurements, section.Name, option.Description);
                    bushingTenantId = option.TenantIds.First();

                    criticalLoadPathSections.Add(new CriticalLoadPathReportModelSection()
                    {
                        SectionName = option.SectionName,
                        CriticalLoadPathMeasurement = measurements.ToArray(),
                        ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, bushingTenantId, option.SectionImage, sasToken),
                        Description = option.Description,
                        SectionModel = option.SectionModel,
                    });
                    measurements = new List<CriticalLoadPathReportModelMeasurement>();
                    // If only one option has this name, Last() returns the same option, and both
                    // output sections share its name and image.
                    option = reportOption.Options.Where(c => c.OptionName.Trim().ToUpper().Equals(section.Name.Trim().ToUpper())).Last();
                    isPrevSec = true;
                }

                // A field whose upper-cased name contains any entry of CustomFieldNameList takes
                // the custom path below. Every other field becomes a plain row.
                if (ElevatorsReportUtils.CustomFieldNameList.Any(fieldName.ToUpper().Contains))
                {
                    if (i + 1 < section.FormFields.Length &&
                        (fieldName.ToUpper().StartsWith("VISUALLY INSPECT FOR CRACKS,LOOSE FITS/CONNECTIONS,ELONGATION OF PARTS,OVERLOADING,CORROSION,DEFORMATION") ||
                        fieldName.ToUpper().StartsWith("CHECK THAT THE LATCH IS NOT FORCED OUTWARDS WHEN THE ELEVATOR IS WEDGED OPEN") ||
                        fieldName.ToUpper().StartsWith("HANG THE ELEVATOR IN THE OPEN POSITION, TILTING IT FORWARD. CHECK FOR CORRECT FIXATION OF THE TOP OF THE LATCH SPRING STOP PIN") ||
                        (fieldName.ToUpper().StartsWith("MAGNETIC PARTICLE INSPECTION (MPI) OF THE LIFTING EARS/ LINK EARS") && !isPrevSec)))
                    {
                        // Consumes the next field and reports it as the measurement instead of the
                        // current one. The current field only acts as a header for it. A matched
                        // header that is the last field in the section has no next field and is
                        // handled by the branches below.
                        i++;
                        field = section.FormFields[i];

                        measurements.Add(new CriticalLoadPathReportModelMeasurement()
                        {
                            // Combine the first character to a upper letter with rest as lower case string.
                            FieldName = field.Name[0].ToString().ToUpper() + field.Name.ToLower().Substring(1),
                            FieldValue = field.Value != null ? field.Value.ToString() : string.Empty,
                            IsPassFail = field.IsPassFail,
                        });
                        continue;
                    }
                    else if (fieldName.ToUpper().StartsWith("MEASUREMENT \"R\"") || fieldName.ToUpper().StartsWith("MEASUREMENT \"E\"") || fieldName.ToUpper().StartsWith("ELEVATOR EAR RADIUS \"R\" (INCHES)"))
                    {
                        // The index advance plus the loop's own increment skip two fields. The
                        // "R"/"E" measurement or ear radius field and the field after it both stay
                        // out of the output.
                        i++;
                        continue;
                    }
                    else if (fieldName.ToUpper().Equals("TOOL JOINT OD GREATER THAN CALCULATED MIN. REQ. TOOL JOINT OD") ||
                        fieldName.ToUpper().Equals("TOOL JOINT OD GREATER THAN CALCULATED MINIMUM REQUIRED TOOL JOINT OD"))
                    {
                        // These tool joint comparison fields are reported as they are, with their
                        // own pass/fail flag, bypassing FillFieldNameCustom.
                        measurements.Add(new CriticalLoadPathReportModelMeasurement()
                        {
                            FieldName = fieldName,
                            FieldValue = fieldValue ?? string.Empty,
                            IsPassFail = fieldIsPassFail,
                        });
                        continue;
                    }
                    else if (i + 1 < section.FormFields.Length && !(fieldName.ToUpper().StartsWith("NOMINAL BUSHING ID") ||
                        fieldName.ToUpper().Equals("TOOL JOINT OD (INCHES)") ||
                        fieldName.ToUpper().StartsWith("DRILL COLLAR OUTER DIAMETER") ||
                        fieldName.ToUpper().StartsWith("NOMINAL SIZE") ||
                        fieldName.ToUpper().StartsWith("TOOL JOINT OD GREATER") ||
                        (fieldName.ToUpper().StartsWith("MIN. REQ. TOOL JOINT OD") && !section.Name.Trim().ToUpper().Equals("MANUAL ELEVATORS DRILLPIPE BUSHING INSPECTION")) ||
                        fieldName.ToUpper().StartsWith("MINIMUM REQUIRED TOOL JOINT OD (CALCULATED, INCHES)") ||
                        (fieldName.ToUpper().StartsWith("PULL ON LOCK HANDLE TO BRING LATCH AGAINST") && section.Name.Trim().ToUpper().Equals("MANUAL ELEVATORS LATCH, LUG AND BODY INSPECTION (SLX, DOUBLE DOOR)")) ||
                        fieldName.ToUpper().Equals("DOOR HINGE PINS (UT) (DOOR HINGE PINS (UT)") ||
                        fieldName.ToUpper().Equals("TOOL JOINT OD") ||
                        fieldName.ToUpper().Equals("BOX OUTER DIAMETER (INCHES)")))
                    {
                        // For custom fields not listed here, the value comes from the following
                        // field. The name and value of the current field are still passed to
                        // FillFieldNameCustom together with that next field. Listed fields pass
                        // themselves twice instead, as does a custom field that is the last one
                        // in the section.
                        i++;
                    }

                    // The third argument is the next field when the index was advanced above, and
                    // otherwise the current field again. The name and value come from the current
                    // field either way, since field was not reassigned on this path.
                    measurements.Add(ElevatorsReportUtils.FillFieldNameCustom(field.Name, field.Value?.ToString(), section.FormFields[i], option));
                    continue;
                }
                else
                {
                    // A field that matches no custom rule becomes a plain row. A null value
                    // becomes an empty string.
                    measurements.Add(new CriticalLoadPathReportModelMeasurement()
                    {
                        FieldName = fieldName,
                        FieldValue = fieldValue != null ? fieldValue : string.Empty,
                        IsPassFail = fieldIsPassFail,
                    });
                }
            }

            // The closing section is labelled with a null description, while a split-off header
            // section passes the option's description.
            ElevatorsReportUtils.FillSectionNameCustom(measurements, section.Name, null);
            // The image uses the option in effect at this point, which after a split is the last
            // option with the section's name.
            bushingTenantId = option.TenantIds.First();

            criticalLoadPathSections.Add(new CriticalLoadPathReportModelSection()
            {
                SectionName = option.SectionName,
                CriticalLoadPathMeasurement = measurements.ToArray(),
                ImageSection = SafetyReportUtils.GetImageURL(fileRepositoryBaseUrl, bushingTenantId, option.SectionImage, sasToken),
                Description = option.Description,
                SectionModel = option.SectionModel,
            });
        }

        // The result holds one entry per non-excluded section, plus one extra entry for each split
        // header field met.
        return criticalLoadPathSections.ToArray();
    }
}
