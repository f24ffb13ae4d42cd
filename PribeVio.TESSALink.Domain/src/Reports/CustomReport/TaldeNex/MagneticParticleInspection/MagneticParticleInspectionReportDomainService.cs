/*
 * Builds a magnetic particle inspection report from submitted forms, rendered through a .docx
 * template. Generate stores the caller's time zone offset, searches for matching forms with a cap
 * of 5000, and hands them to ConvertToReportData. That method loads the user's date format, the
 * forms' assets, the current theme and the tenant preferences. It keeps only the newest form per
 * asset and copies asset data and named form-section fields into one page model per form. The
 * finished model is registered as a single data source, and the injected report engine renders it
 * to bytes in the requested output format.
 */
#nullable enable
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.MagneticParticleInspection
{
    public class MagneticParticleInspectionReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IMagneticParticleInspectionReportDomainService
    {
        /// <summary>
        /// Name under which the report model is registered as a data source in Generate; the
        /// template's bindings are resolved against this name.
        /// </summary>
        private const string dataSourceName = "MagneticParticleInspetionReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Shared state between the two public methods: Generate writes it, and ConvertToReportData
        /// reads it when formatting the inspector date. If ConvertToReportData is called without a
        /// prior Generate, it stays at the int default of 0.
        /// </summary>
        private int TimeZoneOffset;
        /// <summary>
        /// Each domain service is null-checked and fails with a TESSALinkException naming the
        /// parameter. The file service and current user go to the base class, which also holds the
        /// report engine used in Generate.
        /// </summary>
        public MagneticParticleInspectionReportDomainService(IApplicationContext applicationContext, IReport report, IFormDomainService formDomainService, IAssetDomainService assetDomainService, IFileDomainService fileDomainService, IThemeDomainService themeDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService, IUserPreferencesDomainService userPreferencesDomainService, ICurrentUser currentUser) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template rendered by Generate. It is set here so the base class and Generate share
            // one file name.
            TemplateFileName = "MagneticParticleInspetionReport.docx";
            _formDomainService = formDomainService ?? throw new TESSALinkException("formDomainService");
            _assetDomainService = assetDomainService ?? throw new TESSALinkException("assetDomainService");
            _themeDomainService = themeDomainService ?? throw new TESSALinkException("themeDomainService");
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException("tenantPreferencesDomainService");
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException("userPreferencesDomainService");
        }

        /// <summary>
        /// Turns already-searched forms into the report model. The forms are deduplicated to one
        /// per asset, and each survivor maps to a page entry whose LastPage flag marks the final
        /// entry. reportTemplateId may be null or empty to fall back to the theme's default
        /// template.
        /// </summary>
        public async Task<MagneticParticleInspectionReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId)
        {
            MagneticParticleInspectionReportModel reportModel = null;
            List<MagneticParticleInspectionReportModelForm> MagneticParticleInspectionReportModelList = new List<MagneticParticleInspectionReportModelForm>();

            IUserPreferences userPreferences = await _userPreferencesDomainService.GetPreferences();
            // The user's stored preference is converted once and reused for every inspector date
            // in the loop below.
            var dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference);

            // Asset ids are taken from all forms, duplicates included, so every asset the loop can
            // look up is fetched in one call.
            IAsset[] assets = await _assetDomainService.GetByIds(tenantId, forms.Select(x => x.Asset.Id).ToArray(), true, true, false);
            // One token is generated per report and shared by every header, footer, photograph and
            // signature URL built below.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            // An explicit template id selects that template; otherwise the theme's default
            // template is used. If neither matches, reportTemplate is null and the report has no
            // logos.
            var reportTemplate = !string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            ITenantPreferences tenantPreferenceObject = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // Header and footer logos are only resolved when a report template was found;
            // otherwise both images stay null. The page-number switches come from the tenant
            // preferences, not the theme.
            reportModel = new MagneticParticleInspectionReportModel()
            {
                HeaderImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken) : null,
                FooterImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken) : null,
                ShowPageNumber = tenantPreferenceObject.ShowReportPageNumber,
                ShowTotalPages = tenantPreferenceObject.ShowReportTotalPages
            };

            // Sorting newest first before grouping makes FirstOrDefault pick each asset's latest
            // form. Groups keep the order of their first element, so assets appear newest first.
            // Example: forms B (asset 1, day 5), C (asset 2, day 4) and A (asset 1, day 3) sort to
            // B, C, A, group to [B, A] and [C], and yield B then C.
            var uniqueFormListBasedOnLatestCreatedDate = forms.OrderByDescending(x => x.CreatedDate).GroupBy(x => x.Asset.Id).Select(x => x.FirstOrDefault());
            // The foreach casts each IForm to the concrete Form, whose sections and fields the
            // loop reads.
            foreach (Form form in uniqueFormListBasedOnLatestCreatedDate)
            {
                MagneticParticleInspectionReportModelForm MagneticParticleFormModel = new MagneticParticleInspectionReportModelForm();

                // Matches the form to its asset from the batch loaded above, by id.
                IAsset asset = assets.FirstOrDefault(x => x.Id == form.Asset.Id);
                MagneticParticleFormModel.ClientOwner = asset.Owner.Name;
                MagneticParticleFormModel.ClientPurchaseOrder = form.CustPO;
                MagneticParticleFormModel.JobNo = form.Order;
                // The asset-to-report mapping is positional as written: Make takes ModelNumber,
                // Model takes PartNumber and PartNo takes SerialNumber.
                MagneticParticleFormModel.Make = asset.ModelNumber;
                MagneticParticleFormModel.IdNumber = asset.Number;
                MagneticParticleFormModel.Model = asset.PartNumber;
                MagneticParticleFormModel.PartNo = asset.SerialNumber;


                // Sections are matched by exact, case-sensitive name. Unrecognised sections are
                // ignored, and a repeated section name overwrites values written by an earlier
                // one.
                foreach (FormSection formSection in form.FormSections)
                {
                    if (formSection.Name.Equals("Procedure"))
                    {
                        MagneticParticleFormModel.Procedure.ProcedureNo = SafetyReportUtils.GetValueByFormFieldName(formSection, "Procedure");
                        MagneticParticleFormModel.Procedure.Specification = SafetyReportUtils.GetValueByFormFieldName(formSection, "Specification");
                        MagneticParticleFormModel.Procedure.DrawingNo = SafetyReportUtils.GetValueByFormFieldName(formSection, "Drawing");
                        MagneticParticleFormModel.Procedure.EquipmentType = SafetyReportUtils.GetValueByFormFieldName(formSection, "Equipment Type");
                        MagneticParticleFormModel.Procedure.Installation = SafetyReportUtils.GetValueByFormFieldName(formSection, "Installation");
                        MagneticParticleFormModel.Procedure.Component = SafetyReportUtils.GetValueByFormFieldName(formSection, "Component");
                        MagneticParticleFormModel.Procedure.Quantity = SafetyReportUtils.GetValueByFormFieldName(formSection, "Quantity");
                    }
                    if (formSection.Name.Equals("Inspection Equipment"))
                    {
                        MagneticParticleFormModel.InspectionEquipment.ElectromagnetPull10lbs = SafetyReportUtils.GetValueByFormFieldName(formSection, "Electromagnet/Pull 10lbs");
                        MagneticParticleFormModel.InspectionEquipment.PermanentMagnetPull40lbs = SafetyReportUtils.GetValueByFormFieldName(formSection, "Permanent Magnet/Pull 40lbs");
                        MagneticParticleFormModel.InspectionEquipment.Coil = SafetyReportUtils.GetValueByFormFieldName(formSection, "Coil");
                        MagneticParticleFormModel.InspectionEquipment.Material = SafetyReportUtils.GetValueByFormFieldName(formSection, "Material");
                        MagneticParticleFormModel.InspectionEquipment.Longitude = SafetyReportUtils.GetValueByFormFieldName(formSection, "Longitude");
                        MagneticParticleFormModel.InspectionEquipment.Current = SafetyReportUtils.GetValueByFormFieldName(formSection, "Current");
                        MagneticParticleFormModel.InspectionEquipment.PoleSpacing = SafetyReportUtils.GetValueByFormFieldName(formSection, "Pole Spacing");
                        MagneticParticleFormModel.InspectionEquipment.Size = SafetyReportUtils.GetValueByFormFieldName(formSection, "Size");
                        MagneticParticleFormModel.InspectionEquipment.Type = SafetyReportUtils.GetValueByFormFieldName(formSection, "Type");
                        MagneticParticleFormModel.InspectionEquipment.Paint = SafetyReportUtils.GetValueByFormFieldName(formSection, "Paint");
                        MagneticParticleFormModel.InspectionEquipment.Brand = SafetyReportUtils.GetValueByFormFieldName(formSection, "Brand");
                        MagneticParticleFormModel.InspectionEquipment.LightType = SafetyReportUtils.GetValueByFormFieldName(formSection, "Light Type");
                        MagneticParticleFormModel.InspectionEquipment.Ink = SafetyReportUtils.GetValueByFormFieldName(formSection, "Ink");
                        MagneticParticleFormModel.InspectionEquipment.BatchNo = SafetyReportUtils.GetValueByFormFieldName(formSection, "Batch No");
                        MagneticParticleFormModel.InspectionEquipment.TestingEquipment = SafetyReportUtils.GetValueByFormFieldName(formSection, "Testing Equipment");
                        MagneticParticleFormModel.InspectionEquipment.Manufacturer = SafetyReportUtils.GetValueByFormFieldName(formSection, "Manufacturer");
                        MagneticParticleFormModel.InspectionEquipment.Calibrated = SafetyReportUtils.GetValueByFormFieldName(formSection, "Calibrated");
                        MagneticParticleFormModel.InspectionEquipment.WLMeter = SafetyReportUtils.GetValueByFormFieldName(formSection, "W/L Meter");
                        MagneticParticleFormModel.InspectionEquipment.HeatTreatment = SafetyReportUtils.GetValueByFormFieldName(formSection, "Heat Treatment");
                        MagneticParticleFormModel.InspectionEquipment.WeldingProcess = SafetyReportUtils.GetValueByFormFieldName(formSection, "Welding Process");
                        MagneticParticleFormModel.InspectionEquipment.Temp = SafetyReportUtils.GetValueByFormFieldName(formSection, "Temp");
                        MagneticParticleFormModel.InspectionEquipment.Demag = SafetyReportUtils.GetValueByFormFieldName(formSection, "Demag");
                    }
                    if (formSection.Name.Equals("Areas of Inspection"))
                    {
                        MagneticParticleFormModel.AreasOfInspection.AreasOfInspection = SafetyReportUtils.GetValueByFormFieldName(formSection, "Areas of Inspection");
                    }
                    if (formSection.Name.Equals("Results"))
                    {
                        // The photograph field is found by a case-insensitive substring match, so
                        // any field whose name contains this phrase qualifies. The first such
                        // field in the section is used.
                        FormField formFieldReferencePhotograph = formSection.FormFields.FirstOrDefault(x => x.Name.Contains("Reference Photograph", StringComparison.InvariantCultureIgnoreCase));
                        MagneticParticleFormModel.Results.Results = SafetyReportUtils.GetValueByFormFieldName(formSection, "Results");
                        MagneticParticleFormModel.Results.ReferencePhotograph = SafetyReportUtils.GetAttachmentFromFormField(formFieldReferencePhotograph, form.TenantId, _applicationOptions.FileRepositoryBaseUrl, sasToken);
                    }
                    if (formSection.Name.Equals("Recommendation"))
                    {
                        MagneticParticleFormModel.Recommendation.Recommendation = SafetyReportUtils.GetValueByFormFieldName(formSection, "Recommendation");
                    }
                    if (formSection.Name.Equals("Inspector Signature"))
                    {
                        Attachment Signature = SafetyReportUtils.GetSignatureByFormFieldName(formSection, "Signature");
                        MagneticParticleFormModel.Inspector.Name = SafetyReportUtils.GetValueByFormFieldName(formSection, "Name");
                        MagneticParticleFormModel.Inspector.Quals = SafetyReportUtils.GetValueByFormFieldName(formSection, "Quals");
                        // The stored date is formatted with the user's date format and shifted by
                        // the offset captured in Generate.
                        MagneticParticleFormModel.Inspector.Date = SafetyReportUtils.GetFormatedDateByFormFieldName(formSection, "Date", dateFormat, TimeZoneOffset);
                        // Without a signature attachment or its internal name, the signature is an
                        // empty string rather than null.
                        MagneticParticleFormModel.Inspector.Signature = Signature != null && Signature.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, Signature.InternalName, sasToken) : string.Empty;
                    }

                }
                MagneticParticleInspectionReportModelList.Add(MagneticParticleFormModel);
            }
            //set last page element to true to avoid empty space at the end of page of last list element
            //needed logic to remove empty page at the end of report
            if (MagneticParticleInspectionReportModelList.Any())
            {
                MagneticParticleInspectionReportModelList.Last().LastPage = true;
            }
            // With no forms, the page list is an empty array and no entry is flagged as the last
            // page.
            reportModel.MagneticParticleInspectionReportModelForm = MagneticParticleInspectionReportModelList.ToArray();
            return reportModel;
        }

        /// <summary>
        /// Entry point for report generation. The order matters: the time zone offset must be
        /// stored before ConvertToReportData runs, because that method reads it from the field.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            // Upper bound on how many forms one report may contain.
            int pageSizeLimit = 5000;
            SearchCriteria<Form> searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchCriteria.PageNumber = 1;
            // Requesting one item more than the limit detects overflow without a separate count. A
            // result of 5001 means there were too many forms, while exactly 5000 still passes.
            searchCriteria.PageSize = pageSizeLimit + 1;
            // The search is built from the input parameters, and SearchAssetCurrentState is passed
            // through to the form search.
            IForm[] forms = await _formDomainService.Search(tenantId, searchCriteria, true, inputParameter.SearchAssetCurrentState);
            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            MagneticParticleInspectionReportModel reportModel = await ConvertToReportData(tenantId, forms, inputParameter.ReportTemplateId);

            // The whole model is wrapped in a single named data source, together with the input
            // parameters.
            ReportDataSource dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportModel);
            // Renders the template with that data source into the requested output format and
            // returns the file bytes.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { dataSource });
        }
    }
}
