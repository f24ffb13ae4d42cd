/*
 * Builds the rotary table inspection report. Generate loads the tenant's custom report options and
 * can narrow the form search to templates whose report title is listed. It fetches at most 5000
 * forms and passes the completed ones to ConvertToReportData. That method groups the forms by
 * asset and calls FillRotaryTableForm for each form. FillRotaryTableForm matches every section to
 * a report option by name and turns its fields into measurement rows, pairing a label field with
 * the reading field after it and adding fixed text rows for four named sections. The resulting
 * model is bound to the Word template under a fixed data source name and rendered in the requested
 * output format.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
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

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.RotaryTable
{
    public class RotaryTableReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IRotaryTableReportDomainService
    {
        #region Private Fields
        /// <summary>
        /// Report id used to look up the report options that supply section titles, descriptions
        /// and images.
        /// </summary>
        private const string customReportCode = "rotaryTable";
        /// <summary>
        /// Name under which the report model is exposed to the template.
        /// </summary>
        private const string dataSourceName = "RotaryTableReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        /// <summary>
        /// Upper-case fragments that mark a field as the label of a measurement pair. A field
        /// matches when its upper-cased name contains any entry, so the colon in the taper entry
        /// must appear in the field name too.
        /// </summary>
        private readonly string[] customFieldNameList =
                        {
                "STYLE",
                "DIMENSION A",
                "DIMENSION B",
                "TAPER:",
                "GAP A-B",
                "HINGE PIN DIAMETER"
            };
        #endregion

        #region Constructor
        /// <summary>
        /// The application context, report, file service and current user go to the base class.
        /// Each other service is required, and a null one throws a TESSALinkException carrying the
        /// parameter name.
        /// </summary>
        public RotaryTableReportDomainService (IApplicationContext applicationContext
                                        , IReport report
                                        , ICurrentUser currentUser
                                        , IFileDomainService fileDomainService
                                        , IFormDomainService formDomainService
                                        , IFormTemplateDomainService formTemplateDomainService
                                        , ICustomReportDomainService customReportDomainService
                                        , ITenantPreferencesDomainService tenantPreferencesDomainService
                                        , IReportOptionsDomainService reportOptionsDomainService) : base (applicationContext, report, fileDomainService, currentUser)
        {
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _formDomainService = formDomainService ?? throw new TESSALinkException (nameof (formDomainService));
            _reportOptionsDomainService = reportOptionsDomainService ?? throw new TESSALinkException (nameof (reportOptionsDomainService));
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException (nameof (formTemplateDomainService));
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException (nameof (customReportDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException (nameof (tenantPreferencesDomainService));
        }
        #endregion
        /// <summary>
        /// Page-number flags come from tenant preferences. Forms are then grouped by asset, in the
        /// order each asset first appears, into one entry per asset that holds the sections of all
        /// its forms.
        /// </summary>
        public async Task<CriticalLoadPathReportModel> ConvertToReportData (string tenantId, IForm[] forms)
        {

            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant (tenantId);
            var reportData = new CriticalLoadPathReportModel ()
            {
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            // With no forms the model is flagged as empty and no report options are read.
            if (forms == null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }
            // One token is generated per report and reused for every section image URL.
            var sasToken = base.UnitOfWork.GetFileRepository<File> ().GenerateSasToken ();

            var criticalLoadPathFormList = new List<CriticalLoadPathReportModelForm>();
            var reportOption = await _reportOptionsDomainService.GetByReportId (customReportCode);
            if (reportOption == null)
            {
                // When this report has no options, the model is returned with no rotary table
                // entries and without the empty flag set.
                return reportData;
            }
            foreach (var assetId in forms.Select (c => c.Asset.Id).Distinct())
            {
                var criticalLoadPathForm = new CriticalLoadPathReportModelForm ();
                // Each form's sections are appended after those of the previous one, so an asset
                // with several forms shows the sections of all its forms.
                foreach (var form in forms.Where (c => c.Asset.Id.Equals (assetId)))
                {
                    criticalLoadPathForm.CriticalLoadPathSection = (criticalLoadPathForm.CriticalLoadPathSection ?? Array.Empty<CriticalLoadPathReportModelSection> ()).Concat (FillRotaryTableForm(form.FormSections, sasToken, this._applicationOptions.FileRepositoryBaseUrl, reportOption)).ToArray ();
                }
                // The serial number is taken from the asset of the first form with this asset id.
                criticalLoadPathForm.SerialNumber = forms.Where (c => c.Asset.Id.Equals (assetId)).Select (c => c.Asset).First ().Number;
                criticalLoadPathFormList.Add (criticalLoadPathForm);
            }
            reportData.RotaryTable = criticalLoadPathFormList.ToArray ();
            return reportData;
        }

        /// <summary>
        /// Sections named in the shared exception list are dropped. The rest are matched to a
        /// report option by trimmed, case-insensitive name, and that option supplies the section's
        /// title, description and image.
        /// </summary>
        public CriticalLoadPathReportModelSection[] FillRotaryTableForm(FormSection[] formSections, string sasToken, string fileRepositoryBaseUrl, ReportOption reportOption)
        {
            List<CriticalLoadPathReportModelSection> criticalLoadPathSection = new List<CriticalLoadPathReportModelSection>();

            foreach (var section in formSections.Where (c => !CriticalLoadPathReportUtils.ExceptionList.Contains (c.Name.Trim ().ToUpper ())))
            {
                var option = reportOption.Options.Where (c => c.OptionName.Trim ().ToUpper ().Equals (section.Name.Trim ().ToUpper ())).FirstOrDefault ();

                if (option == null)
                {
                    // A section with no matching option still adds an empty entry, so it keeps its
                    // place in the output.
                    criticalLoadPathSection.Add (new CriticalLoadPathReportModelSection ()
                    {
                    });
                    continue;
                }

                List<CriticalLoadPathReportModelMeasurement> rotaryTableMeasurementList = new List<CriticalLoadPathReportModelMeasurement>();
                for (int i = 0; i < section.FormFields.Length; i++)
                {
                    var formfields = section.FormFields[i];
                    var isPassFail = formfields.IsPassFail;
                    var readingValue = formfields.Value?.ToString ();
                    // The display name is the first character upper-cased followed by the rest
                    // lower-cased, so "HINGE PIN" becomes "Hinge pin". The name needs at least one
                    // character for the index to succeed.
                    var fieldName = char.ToUpper (formfields.Name[0]).ToString () + formfields.Name.ToLower ().Substring (1);

                    if (customFieldNameList.Any (fieldName.ToUpper ().Contains))
                    {
                        // Every listed field except STYLE is followed by its reading field: the
                        // index moves forward one so the next field supplies the value and is not
                        // listed again. The label text is still taken from the first field.
                        // A non-STYLE match on the last field of a section has no reading field
                        // and supplies its own value.
                        if (!fieldName.ToUpper ().Contains ("STYLE") && i + 1 < section.FormFields.Length)
                        {
                            i = i + 1;
                        }
                        // The label field's name and value and the field at the current index form
                        // one measurement. That field is the reading field after the advance, or
                        // the label itself for STYLE.
                        rotaryTableMeasurementList.Add (RotaryTableReportUtils.FillFieldNameRotaryTable (formfields.Name, formfields.Value?.ToString(), section.FormFields[i]));
                    }
                    else
                    {
                        // Any other field is listed as it is, with a missing value shown as empty
                        // text.
                        rotaryTableMeasurementList.Add (new CriticalLoadPathReportModelMeasurement ()
                        {
                            FieldName = fieldName,
                            FieldValue = readingValue ?? string.Empty,
                            IsPassFail = isPassFail
                        });
                    }
                }
                // The fixed text rows are placed by list position, so they depend on how many
                // fields were collected above and in what order.
                if (section.Name.Trim ().ToUpper ().Equals ("ROTARY TABLE BOWL WEAR INSPECTION"))
                {
                    RotaryTableReportUtils.AddInfoRotaryTableBowlWear (rotaryTableMeasurementList);
                }
                if (section.Name.Trim ().ToUpper ().Equals ("MASTER BUSHING FIT CHECK"))
                {
                    RotaryTableReportUtils.AddInfoRotaryTableMasterBushing (rotaryTableMeasurementList);
                }
                if (section.Name.Trim ().ToUpper ().Equals ("HINGE PIN WEAR CHECK"))
                {
                    RotaryTableReportUtils.AddInfoRotaryTableHingePinWear (rotaryTableMeasurementList);
                    // Default rows are appended only after the hinge pin rows have been inserted.
                    CriticalLoadPathReportUtils.AddInfoMeasurementDefault(rotaryTableMeasurementList);
                }
                if (section.Name.Trim ().ToUpper ().Equals ("ADAPTER RING INSPECTION"))
                {
                    RotaryTableReportUtils.AddInfoRotaryTableAdapter (rotaryTableMeasurementList);
                }
                // The option's first tenant id builds the image URL, so an option with no tenant
                // ids makes First throw.
                var tenantId = option.TenantIds.First ();
                criticalLoadPathSection.Add (new CriticalLoadPathReportModelSection ()
                {
                    SectionName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(option.OptionName.ToLower()),
                    CriticalLoadPathMeasurement = rotaryTableMeasurementList.ToArray (),
                    ImageSection = SafetyReportUtils.GetImageURL (fileRepositoryBaseUrl, tenantId, option.SectionImage, sasToken),
                    Description = option.Description
                });
            }

            return criticalLoadPathSection.ToArray ();
        }

        /// <summary>
        /// The template id filter must be set on the input parameters before the search expression
        /// is built from them, which is why the option lookup comes first.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            #region Report Options
            base.TemplateFileName = "RotaryTableReport.docx";
            // The first custom report record for the rotary table report type is taken and its
            // Options JSON deserialized. If the tenant has no such record, First throws.
            var result = JsonConvert.DeserializeObject<CustomReportOptions>(
                (await this._customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(
                    typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.RotaryTableReport))).First().Options.ToString());
            #endregion
            #region Search

            if (result.ReportTitles != null && result.ReportTitles.Any ())
            {

                var searchValue = result.ReportTitles.Select (c => c.Trim ()).ToArray ();
                var templateSearchCriteria = SearchCriteria<FormTemplate>.CreateNew ();
                templateSearchCriteria.AddItem ("reportTitle", SearchCriteriaOperation.In, searchValue, null, SearchCriteriaCondition.And);
                var templates = await _formTemplateDomainService.Search (tenantId, templateSearchCriteria, true);
                // This replaces any template ids already on the input parameters. Titles that
                // match no template leave an empty id list.
                inputParameter.FormTemplateIds = templates.Select (c => c.Id).ToArray ();
            }
            int pageSizeLimit = 5000;
            var criteria = SafetyReportUtils.BuildSearchExpression (inputParameter);
            criteria.PageNumber = 1;
            // Requesting one row more than the limit shows whether more than 5000 forms match
            // without reading them all. Exactly 5000 forms pass; 5001 throw.
            criteria.PageSize = pageSizeLimit + 1;
            var forms = await _formDomainService.Search (tenantId, criteria, true);
            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException ("This report contains more than 5000 forms, please refine your search and try again.");
            }
            #endregion

            // Only forms with completed status reach the report.
            var reportData = await this.ConvertToReportData (tenantId, forms.Where (c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).ToArray ());

            var reportDataSource = ReportDataSource.CreateNew (dataSourceName, inputParameter, reportData);

            return await base.Report.Generate (tenantId, TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }
    }
}
