/*
 * Builds one combined critical load path report from completed inspection forms and renders it as
 * a document. Generate reads the tenant's custom report settings, can narrow the form search to
 * templates whose report titles are configured, caps the search at 5000 forms and passes the
 * completed ones to ConvertToReportData. That method fills page-number settings and the cover
 * image or multiple-owner flag. It then calls FillSingleReport once per member of
 * CriticalLoadPathReportType, threading the same model through each call. Each call looks up that
 * type's settings, keeps the forms whose titles match, and copies one section from the matching
 * component service's result into the shared model.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports;
using PribeVio.TESSALink.Domain.Reports.CustomReport;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.CrownBlock;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.DeadlineAnchorAuxiliary;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.DeadlineAnchorMain;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.PowerRotatingHookAdapters;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.RotaryTable;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TopDrive;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockAuxiliary;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockMain;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Elevators;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Slips;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CrownBlock
{
    public class CriticalLoadPathReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ICriticalLoadPathReportDomainService
    {
        /// <summary>
        /// Name under which the report model is registered in the data source handed to
        /// Report.Generate.
        /// </summary>
        const string dataSourceName = "CriticalLoadPathReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly ICrownBlockReportDomainService _crownBlockReportDomainService;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IDeadlineAnchorAuxiliaryReportDomainService _deadlineAnchorAuxiliaryReportDomainService;
        private readonly IDeadlineAnchorMainReportDomainService _deadlineAnchorMainReportDomainService;
        private readonly IElevatorsReportDomainService _elevatorsReportDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IPowerRotatingHookAdaptersReportDomainService _powerRotatingHookAdaptersReportDomainService;
        private readonly IRotaryTableReportDomainService _rotaryTableReportDomainService;
        private readonly ISlipsReportDomainService _slipsReportDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly ITopDriveReportDomainService _topDriveReportDomainService;
        private readonly ITravelingBlockAuxiliaryReportDomainService _travelingBlockAuxiliaryReportDomainService;
        private readonly ITravelingBlockMainReportDomainService _travelingBlockMainReportDomainService;
        /// <summary>
        /// Every domain service argument must be non-null, or a TESSALinkException carrying the
        /// parameter name is thrown; the application options value is read once here.
        /// </summary>
        public CriticalLoadPathReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser,
            IFormDomainService formDomainService, IFormTemplateDomainService formTemplateDomainService,
            ISlipsReportDomainService slipsReportDomainService, ICustomReportDomainService customReportDomainService,
            ICrownBlockReportDomainService crownBlockReportDomainService, IElevatorsReportDomainService elevatorsReportDomainService,
            ITopDriveReportDomainService topDriveReportDomainService, IRotaryTableReportDomainService rotaryTableReportDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService, ITravelingBlockMainReportDomainService travelingBlockMainReportDomainService,
            IDeadlineAnchorMainReportDomainService deadlineAnchorMainReportDomainService, IDeadlineAnchorAuxiliaryReportDomainService deadlineAnchorAuxiliaryReportDomainService,
            IPowerRotatingHookAdaptersReportDomainService powerRotatingHookAdaptersReportDomainService, ITravelingBlockAuxiliaryReportDomainService travelingBlockAuxiliaryReportDomainService, IFileDomainService fileDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Kept for FileRepositoryBaseUrl, which ConvertToReportData uses as the prefix of the
            // cover image URL.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _topDriveReportDomainService = topDriveReportDomainService ?? throw new TESSALinkException(nameof(topDriveReportDomainService));
            _elevatorsReportDomainService = elevatorsReportDomainService ?? throw new TESSALinkException(nameof(elevatorsReportDomainService));
            _slipsReportDomainService = slipsReportDomainService ?? throw new TESSALinkException(nameof(slipsReportDomainService));
            _formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException(nameof(customReportDomainService));
            _crownBlockReportDomainService = crownBlockReportDomainService ?? throw new TESSALinkException(nameof(crownBlockReportDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _rotaryTableReportDomainService = rotaryTableReportDomainService ?? throw new TESSALinkException(nameof(rotaryTableReportDomainService));
            _travelingBlockMainReportDomainService = travelingBlockMainReportDomainService ?? throw new TESSALinkException(nameof(travelingBlockMainReportDomainService));
            _deadlineAnchorMainReportDomainService = deadlineAnchorMainReportDomainService ?? throw new TESSALinkException(nameof(deadlineAnchorMainReportDomainService));
            _deadlineAnchorAuxiliaryReportDomainService = deadlineAnchorAuxiliaryReportDomainService ?? throw new TESSALinkException(nameof(deadlineAnchorAuxiliaryReportDomainService));
            _travelingBlockAuxiliaryReportDomainService = travelingBlockAuxiliaryReportDomainService ?? throw new TESSALinkException(nameof(travelingBlockAuxiliaryReportDomainService));
            _powerRotatingHookAdaptersReportDomainService = powerRotatingHookAdaptersReportDomainService ?? throw new TESSALinkException(nameof(powerRotatingHookAdaptersReportDomainService));
        }

        /// <summary>
        /// Steps run in order: load settings, set template ids on inputParameter, build and run the
        /// form search from that mutated inputParameter, reject oversize results, build the model,
        /// render.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Set on the base class on each call, before the template name is passed to
            // Report.Generate.
            TemplateFileName = "CriticalLoadPathReport.docx";
            // The lookup code comes from the CriticalLoadPathReport enum member; First throws if
            // the tenant has no entry for it.
            var customReports = await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), CriticalLoadPathReportType.CriticalLoadPathReport));
            var customReport = customReports.First();
            // Options is turned back into JSON text and deserialized with Newtonsoft into
            // CustomReportOptions.
            var customReportOptions = JsonConvert.DeserializeObject<CustomReportOptions>(customReport.Options!.ToString()!);
            // With no titles configured, inputParameter.FormTemplateIds is left exactly as the
            // caller supplied it.
            if (customReportOptions.ReportTitles != null && customReportOptions.ReportTitles.Any())
            {
                // Trimming lets a configured " Top Drive " match a template titled "Top Drive".
                var reportTitles = customReportOptions.ReportTitles.Select(c => c.Trim()).ToArray();
                SearchCriteria<FormTemplate> formTemplateSearchCriteria = SearchCriteria<FormTemplate>.CreateNew();
                formTemplateSearchCriteria.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
                var templates = await _formTemplateDomainService.Search(tenantId, formTemplateSearchCriteria);
                // Replaces any template ids the caller supplied with the ids of the matching
                // templates.
                inputParameter.FormTemplateIds = templates.Select(c => c.Id).ToArray();
            }

            // One page of limit + 1 is requested so that getting 5001 rows proves more than 5000
            // exist, without counting separately or paging.
            int pageSizeLimit = 5000;
            // Receives inputParameter after FormTemplateIds may have been replaced above, so the
            // template filter must be set before this call.
            SearchCriteria<Form>? formSearchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            formSearchCriteria.PageNumber = 1;
            formSearchCriteria.PageSize = pageSizeLimit + 1;
            var searchedForms = await _formDomainService.Search(tenantId, formSearchCriteria, true, false);
            // For example, 5001 returned forms throw here, while exactly 5000 are accepted.
            if (searchedForms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }
            // Only forms in Completed status reach the report model.
            CriticalLoadPathReportModel reportData = await ConvertToReportData(tenantId, searchedForms.Where(c => c.Status == FormStatus.Completed || c.Status == FormStatus.Completed).ToArray());
            // Bundles the data source name, the input parameters and the model for the renderer.
            ReportDataSource dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);
            // The output format is taken from the input parameters; the rendered bytes are
            // returned unchanged.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, dataSource);
        }

        /// <summary>
        /// Creates the model, sets cover and owner details once, then lets FillSingleReport add
        /// each component section in enum order.
        /// </summary>
        private async Task<CriticalLoadPathReportModel> ConvertToReportData(string tenantId, IForm[] forms)
        {
            ITenantPreferences tenantPreference = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            CriticalLoadPathReportModel reportData = new()
            {
                ShowPageNumber = tenantPreference.ShowReportPageNumber,
                ShowTotalPages = tenantPreference.ShowReportTotalPages
            };
            // An empty set returns a model with only page settings and NoDataFound set, with no
            // cover image or sections.
            if (forms is null || forms.Length == 0)
            {
                reportData.NoDataFound = true;
                return reportData;
            }
            // A single token is generated per report and appended to the cover image URL.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            // Distinct owner ids decide between one cover image and the multiple-owner flag.
            var ownerIds = forms.Select(c => c.Asset.Owner.Id).Distinct().ToArray();
            if (ownerIds != null && ownerIds.Length == 1)
            {
                // Uses the second segment of the owner id split on "::"; an id "x::y" gives base
                // URL + "y/COVERIMAGE.JPG" + token + "&.jpeg".
                reportData.CoverImage = _applicationOptions.FileRepositoryBaseUrl + ownerIds.First().Split("::")[1] + "/COVERIMAGE.JPG" + sasToken + "&.jpeg";
            }
            else
            {
                // Reached when the forms belong to two or more owners; no cover image is set then.
                reportData.MultipleOwner = true;
            }
            // Includes the CriticalLoadPathReport member itself, for which FillSingleReport has no
            // section branch and so sets nothing.
            foreach (CriticalLoadPathReportType customReportType in Enum.GetValues(typeof(CriticalLoadPathReportType)))
            {
                // FillSingleReport returns the same instance it was given, so each pass adds its
                // section to one accumulating model.
                reportData = await FillSingleReport(reportData, forms, customReportType, tenantId);
            }
            // Set to false after all passes, even if no component section was filled.
            reportData.NoDataFound = false;
            return reportData;
        }

        /// <summary>
        /// Adds at most one section for customReportType; every path returns the received
        /// reportData, and fields outside the chosen section are left untouched.
        /// </summary>
        private async Task<CriticalLoadPathReportModel> FillSingleReport(CriticalLoadPathReportModel reportData, IForm[] forms, CriticalLoadPathReportType customReportType, string tenantId)
        {
            // The lookup code is derived from this enum member, so each component type has its own
            // settings entry.
            var customReportsByTenant = await _customReportDomainService.GetByCode(tenantId, CriticalLoadPathReportUtils.GetEnumMemberFromCLPType(typeof(CriticalLoadPathReportType), customReportType));
            // A null or empty result means no custom report exists for this type.
            if (customReportsByTenant?.FirstOrDefault() is null)
            {
                return reportData;
            }
            var customReport = customReportsByTenant.First();
            // Same Newtonsoft round trip as in Generate, here for the component's own settings.
            var customReportOptions = JsonConvert.DeserializeObject<CustomReportOptions>(customReport.Options!.ToString()!);
            // Stays null when no titles are configured, so a type without titles contributes no
            // section.
            IForm[]? filteredForms = null;
            if (customReportOptions.ReportTitles != null && customReportOptions.ReportTitles.Any())
            {
                var reportTitles = customReportOptions.ReportTitles.Select(c => c.Trim()).ToArray();
                SearchCriteria<FormTemplate> formTemplateSearchCriteria = SearchCriteria<FormTemplate>.CreateNew();
                formTemplateSearchCriteria.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
                var templates = await _formTemplateDomainService.Search(tenantId, formTemplateSearchCriteria);
                // Compares trimmed, lower-cased titles, so a form titled "Crown Block " matches a
                // configured "crown block".
                filteredForms = forms.Where(c => customReportOptions.ReportTitles.Select(a => a.Trim().ToLower()).Contains(c.ReportTitle.Trim().ToLower())).ToArray();
            }
            // If no form matches, the model is returned without this section.
            if (filteredForms != null && filteredForms.Any())
            {
                // Each branch asks one component service for a full model built from the filtered
                // forms and copies only that service's own section.
                if (customReportType == CriticalLoadPathReportType.CrownBlockReport)
                {
                    reportData.CrownBlock = (await _crownBlockReportDomainService.ConvertToReportData(tenantId, filteredForms)).CrownBlock;
                }

                if (customReportType == CriticalLoadPathReportType.TravelingBlockMainReport)
                {
                    reportData.TravelingBlockMainSide = (await _travelingBlockMainReportDomainService.ConvertToReportData(tenantId, filteredForms)).TravelingBlockMainSide;
                }

                if (customReportType == CriticalLoadPathReportType.DeadlineAnchorAuxiliaryReport)
                {
                    reportData.DeadlineAnchorAuxiliary = (await _deadlineAnchorAuxiliaryReportDomainService.ConvertToReportData(tenantId, filteredForms)).DeadlineAnchorAuxiliary;
                }

                if (customReportType == CriticalLoadPathReportType.DeadlineAnchorMainReport)
                {
                    reportData.DeadlineAnchorMain = (await _deadlineAnchorMainReportDomainService.ConvertToReportData(tenantId, filteredForms)).DeadlineAnchorMain;
                }

                if (customReportType == CriticalLoadPathReportType.ElevatorsReport)
                {
                    reportData.Elevators = (await _elevatorsReportDomainService.ConvertToReportData(tenantId, filteredForms)).Elevators;
                }

                if (customReportType == CriticalLoadPathReportType.PowerRotatingHookAdaptersReport)
                {
                    reportData.PowerRotatingHookAdapters = (await _powerRotatingHookAdaptersReportDomainService.ConvertToReportData(tenantId, filteredForms)).PowerRotatingHookAdapters;
                }

                if (customReportType == CriticalLoadPathReportType.RotaryTableReport)
                {
                    reportData.RotaryTable = (await _rotaryTableReportDomainService.ConvertToReportData(tenantId, filteredForms)).RotaryTable;
                }
                if (customReportType == CriticalLoadPathReportType.SlipsReport)
                {
                    reportData.Slips = (await _slipsReportDomainService.ConvertToReportData(tenantId, filteredForms)).Slips;
                }

                // The top drive result also carries magnetic particle and wall thickness data,
                // which the other branches do not copy.
                if (customReportType == CriticalLoadPathReportType.TopDriveReport)
                {
                    CriticalLoadPathReportModel topDriveReportData = await _topDriveReportDomainService.ConvertToReportData(tenantId, filteredForms);
                    reportData.TopDrive = topDriveReportData.TopDrive;
                    // Copied only when present, so values already in the model are not cleared by
                    // a missing form.
                    if (topDriveReportData.MagneticParticleInspectionReportModelForm != null)
                    {
                        reportData.MagneticParticleInspectionReportModelForm = topDriveReportData.MagneticParticleInspectionReportModelForm;
                        reportData.ShowMagneticParticle = topDriveReportData.ShowMagneticParticle;
                    }

                    // AttachDiagram, Comments, Inspector, Location and ShowWallThickness move
                    // together with the wall thickness form, only when it is non-null.
                    if (topDriveReportData.WallThicknessSurveyReportModelForm != null)
                    {
                        reportData.WallThicknessSurveyReportModelForm = topDriveReportData.WallThicknessSurveyReportModelForm;
                        reportData.AttachDiagram = topDriveReportData.AttachDiagram;
                        reportData.Comments = topDriveReportData.Comments;
                        reportData.Inspector = topDriveReportData.Inspector;
                        reportData.Location = topDriveReportData.Location;
                        reportData.ShowWallThickness = topDriveReportData.ShowWallThickness;
                    }
                }

                if (customReportType == CriticalLoadPathReportType.TravelingBlockAuxiliaryReport)
                {
                    reportData.TravelingBlockAuxiliary = (await _travelingBlockAuxiliaryReportDomainService.ConvertToReportData(tenantId, filteredForms)).TravelingBlockAuxiliary;
                }
            }
            // Same instance as received, whether or not a section was added.
            return reportData;
        }
    }
}
