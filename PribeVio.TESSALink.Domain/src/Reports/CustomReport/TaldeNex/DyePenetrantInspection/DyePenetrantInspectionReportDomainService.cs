/*
 * Builds a dye penetrant inspection report for a tenant. Generate searches forms with a filter
 * built from the input parameters and rejects any result over 5000 forms. ConvertToReportData then
 * pairs each form with its asset, keeps only the newest form per asset, and copies values from
 * named form sections into a nested model, formatting dates with the user's date preference.
 * Header and footer logos come from the theme's report template, and all image URLs in one
 * conversion share a single SAS token. The model goes to the inherited Report together with a
 * fixed Word template.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.DyePenetrantInspection
{
    /// <summary>
    /// Generation is inherited from ReportDomainService, which receives the report, file service
    /// and current user; this class supplies the template name and the data model.
    /// </summary>
    public class DyePenetrantInspectionReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IDyePenetrantInspectionReportDomainService
    {
        /// <summary>
        /// Name under which the converted model is registered in the report data source.
        /// </summary>
        private const string dataSourceName = "DyePenetrantInspectionReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Overwritten from the input on every Generate call, so it holds the value from the most
        /// recent call on this instance.
        /// </summary>
        private int TimeZoneOffset;

        public DyePenetrantInspectionReportDomainService(IApplicationContext applicationContext, IReport report, IFormDomainService formDomainService, IAssetDomainService assetDomainService,
            IFileDomainService fileDomainService, IThemeDomainService themeDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService, IUserPreferencesDomainService userPreferencesDomainService, ICurrentUser currentUser) : base(applicationContext, report, fileDomainService, currentUser)
        {
            TemplateFileName = "DyePenetrantInspectionReport.docx";
            // Each of these injected services is null-checked and throws TESSALinkException
            // carrying the parameter name; applicationContext and currentUser get no such check
            // here.
            _formDomainService = formDomainService ?? throw new TESSALinkException("formDomainService");
            _assetDomainService = assetDomainService ?? throw new TESSALinkException("assetDomainService");
            // The same file service is also handed to the base constructor.
            _fileDomainService = fileDomainService ?? throw new TESSALinkException("fileDomainService");
            _themeDomainService = themeDomainService ?? throw new TESSALinkException("themeDomainService");
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException("tenantPreferencesDomainService");
            // Options are read once at construction, so the file repository base URL stays fixed
            // for this instance's lifetime.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException("userPreferencesDomainService");
        }

        public async override Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            var recordIdlimit = 5000;
            IForm[] forms;
            // Only the first page of results is requested, so the page size alone decides how many
            // forms can come back.
            var measuredRecordkeywordFilter = SafetyReportUtils.BuildSearchExpression(inputParameter);
            measuredRecordkeywordFilter.PageNumber = 1;
            // One more than the limit is requested so an over-limit search shows up in the length
            // alone: 5001 returned forms exceed 5000 and throw, while exactly 5000 pass.
            measuredRecordkeywordFilter.PageSize = recordIdlimit + 1;

            // Searches recursively and passes the caller's choice of whether to search by the
            // asset's current state.
            forms = await _formDomainService.Search(tenantId, measuredRecordkeywordFilter, recursive: true, inputParameter.SearchAssetCurrentState);
            if (forms.Length > recordIdlimit)
            {
                // The message repeats the limit as a literal, so it must be edited along with
                // recordIdlimit.
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }
            // The template id only chooses which theme report template supplies the logos.
            var reportData = await ConvertToReportData(tenantId, forms, inputParameter.ReportTemplateId);
            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);
            // Returns the rendered document bytes in the requested output format.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }

        private async Task<DyePenetrantInspectionReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId)
        {
            DyePenetrantInspectionReportModel dyePenetrantInspectionReportModel = null;
            var DyePenetrantInspectionReportModelList = new List<DyePenetrantInspectionReportModelForm>();

            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            // "MM/dd/yyyy" is passed as the fallback format; the result formats every expiry and
            // inspector date below.
            string dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            // Asset ids repeat when several forms share an asset; the whole set is fetched in one
            // call and matched per form later.
            var assets = await _assetDomainService.GetByIds(tenantId, forms.Select(x => x.Asset.Id).ToArray(), true, true, false);

            // One token is generated per conversion and embedded in every header, footer,
            // photograph and signature URL.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            var appTheme = await _themeDomainService.GetCurrent(tenantId);
            ReportTemplate reportTemplate;
            // A given template id takes priority over the theme default. If no template matches,
            // reportTemplate is null and the report has no logos.
            if (!string.IsNullOrEmpty(reportTemplateId))
                reportTemplate = appTheme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId));
            else
                reportTemplate = appTheme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // With no matching template both logos are null; with a template, both
            // ReportHeaderLogo and ReportFooterLogo must be set, since their InternalName is read
            // directly.
            dyePenetrantInspectionReportModel = new DyePenetrantInspectionReportModel()
            {
                HeaderImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken) : null,
                FooterImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken) : null,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages,
            };
            // Sorting newest first before grouping makes FirstOrDefault the most recent form per
            // asset, and groups keep the order of their first element. Example: forms X1 (asset X,
            // created at 3), Y1 (asset Y, at 2), X2 (asset X, at 1) yield X1 then Y1, and X2 is
            // dropped.
            foreach (var form in forms.OrderByDescending(x => x.CreatedDate).GroupBy(x => x.Asset.Id).Select(x => x.FirstOrDefault()))
            {
                var dyePenetrantInspectionReportModelForm = new DyePenetrantInspectionReportModelForm();
                // The asset must be among those fetched above; a missing one leaves asset null and
                // the next line throws.
                var asset = assets.FirstOrDefault(x => x.Id == form.Asset.Id);
                dyePenetrantInspectionReportModelForm.ClientOwner = asset.Owner.Name;
                dyePenetrantInspectionReportModelForm.ClientPurchaseOrder = form.CustPO;
                dyePenetrantInspectionReportModelForm.JobNo = form.Order;
                dyePenetrantInspectionReportModelForm.Make = asset.ModelNumber;
                dyePenetrantInspectionReportModelForm.IdNumber = asset.Number;
                dyePenetrantInspectionReportModelForm.SerialNo = asset.SerialNumber;
                dyePenetrantInspectionReportModelForm.Model = asset.PartNumber;
                // Sections are matched by exact, case-sensitive name, and the checks are
                // independent, so a section name repeated in a form overwrites the values taken
                // from its earlier copy.
                foreach (var item in form.FormSections)
                {
                    if (item.Name.Equals("Procedure"))
                    {
                        // Fields are found by substring, and the first field in section order
                        // whose name contains the text wins; every looked-up field must exist,
                        // because the FirstOrDefault result is dereferenced.
                        dyePenetrantInspectionReportModelForm.Procedure.ProcedureNo = item.FormFields.FirstOrDefault(x => x.Name.Contains("Procedure")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.Specification = item.FormFields.FirstOrDefault(x => x.Name.Contains("Specification")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.DrawingNo = item.FormFields.FirstOrDefault(x => x.Name.Contains("Drawing")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.Visible = item.FormFields.FirstOrDefault(x => x.Name.Contains("Visible")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.Fluorescent = item.FormFields.FirstOrDefault(x => x.Name.Contains("Fluorescent")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.WaterWash = item.FormFields.FirstOrDefault(x => x.Name.Contains("Water Wash")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.SolventRemovable = item.FormFields.FirstOrDefault(x => x.Name.Contains("Solvent Removable")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.EquipmentType = item.FormFields.FirstOrDefault(x => x.Name.Contains("Equipment Type")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.Installation = item.FormFields.FirstOrDefault(x => x.Name.Contains("Installation")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.Component = item.FormFields.FirstOrDefault(x => x.Name.Contains("Component")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Procedure.Quantity = item.FormFields.FirstOrDefault(x => x.Name.Contains("Quantity")).Value?.ToString();
                    }

                    if (item.Name.Equals("Penetrant"))
                    {
                        dyePenetrantInspectionReportModelForm.Penetrant.Type = item.FormFields.FirstOrDefault(x => x.Name.Contains("Type")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Penetrant.BatchNo = item.FormFields.FirstOrDefault(x => x.Name.Contains("Batch")).Value?.ToString();
                        // A null value stays null; otherwise Convert.ToDateTime parses it and the
                        // user's date format renders it. The "Date" lookup runs twice, so both
                        // calls find the same first matching field.
                        dyePenetrantInspectionReportModelForm.Penetrant.ExpDate = item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value == null ? null : Convert.ToDateTime(item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value).ToString(dateFormat);
                    }

                    if (item.Name.Equals("Cleaner"))
                    {
                        dyePenetrantInspectionReportModelForm.Cleaner.Type = item.FormFields.FirstOrDefault(x => x.Name.Contains("Type")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Cleaner.BatchNo = item.FormFields.FirstOrDefault(x => x.Name.Contains("Batch")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Cleaner.ExpDate = item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value == null ? null : Convert.ToDateTime(item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value).ToString(dateFormat);
                    }

                    if (item.Name.Equals("Developer"))
                    {
                        dyePenetrantInspectionReportModelForm.Developer.Type = item.FormFields.FirstOrDefault(x => x.Name.Contains("Type")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Developer.BatchNo = item.FormFields.FirstOrDefault(x => x.Name.Contains("Batch")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Developer.ExpDate = item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value == null ? null : Convert.ToDateTime(item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value).ToString(dateFormat);
                    }

                    if (item.Name.Equals("Part Information"))
                    {
                        dyePenetrantInspectionReportModelForm.PartInformation.Size = item.FormFields.FirstOrDefault(x => x.Name.Contains("Size")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.PartInformation.Material = item.FormFields.FirstOrDefault(x => x.Name.Contains("Material")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.PartInformation.Surface = item.FormFields.FirstOrDefault(x => x.Name.Contains("Surface")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.PartInformation.DwellTime = item.FormFields.FirstOrDefault(x => x.Name.Contains("Dwell Time")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.PartInformation.HeatTreatment = item.FormFields.FirstOrDefault(x => x.Name.Contains("Heat Treatment")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.PartInformation.WeldingProcess = item.FormFields.FirstOrDefault(x => x.Name.Contains("Welding Process")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.PartInformation.Temperature = item.FormFields.FirstOrDefault(x => x.Name.Contains("Temperature")).Value?.ToString();
                    }

                    if (item.Name.Equals("Areas of Inspection"))
                    {
                        // The field carries the same name as its section, so this reads the first
                        // field in it whose name contains that text.
                        dyePenetrantInspectionReportModelForm.AreasOfInspection.AreasOfInspection = item.FormFields.FirstOrDefault(x => x.Name.Contains("Areas of Inspection")).Value?.ToString();
                    }

                    if (item.Name.Equals("Results"))
                    {
                        // The photograph field is looked up separately so that its attachment, not
                        // its value, is turned into a URL with the shared SAS token.
                        var results = item.FormFields.FirstOrDefault(x => x.Name.Contains("Reference Photograph"));
                        // Substring matching on "Results" picks the first field whose name
                        // contains that word, which need not be the only one.
                        dyePenetrantInspectionReportModelForm.Results.Results = item.FormFields.FirstOrDefault(x => x.Name.Contains("Results")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Results.ReferencePhotograph = SafetyReportUtils.GetAttachmentFromFormField(results, tenantId, _applicationOptions.FileRepositoryBaseUrl, sasToken);
                    }

                    if (item.Name.Equals("Recommendation"))
                    {
                        dyePenetrantInspectionReportModelForm.Recommendation.Recommendation = item.FormFields.FirstOrDefault(x => x.Name.Contains("Recommendation")).Value?.ToString();
                    }

                    if (item.Name.Equals("Inspector"))
                    {
                        // The signature field must exist, because its Signature is read without a
                        // null check on the field itself.
                        var signature = item.FormFields.FirstOrDefault(x => x.Name.Contains("Signature")).Signature;
                        // "Name" matches any field whose name contains it, so field order in the
                        // section decides which one is used.
                        dyePenetrantInspectionReportModelForm.Inspector.Name = item.FormFields.FirstOrDefault(x => x.Name.Contains("Name")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Inspector.Quals = item.FormFields.FirstOrDefault(x => x.Name.Contains("Quals")).Value?.ToString();
                        dyePenetrantInspectionReportModelForm.Inspector.Date = item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value == null ? null : Convert.ToDateTime(item.FormFields.FirstOrDefault(x => x.Name.Contains("Date")).Value).ToString(dateFormat);
                        // An absent signature or one without an internal name yields an empty
                        // string, whereas missing logos above yield null.
                        dyePenetrantInspectionReportModelForm.Inspector.Signature = signature != null && signature.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, signature.InternalName, sasToken) : string.Empty;
                    }
                }

                DyePenetrantInspectionReportModelList.Add(dyePenetrantInspectionReportModelForm);
            }
            // Only the final entry is flagged as the last page; with no forms nothing is flagged
            // and the model gets an empty array.
            if (DyePenetrantInspectionReportModelList.Any())
            {
                DyePenetrantInspectionReportModelList.Last().LastPage = true;
            }
            // Entries keep the order from the grouping loop, newest form first.
            dyePenetrantInspectionReportModel.DyePenetrantInspectionReportModelForm = DyePenetrantInspectionReportModelList.ToArray();
            return dyePenetrantInspectionReportModel;
        }
    }
}
