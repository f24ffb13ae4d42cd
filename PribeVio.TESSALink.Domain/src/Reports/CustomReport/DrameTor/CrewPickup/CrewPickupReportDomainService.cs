/*
 * Builds a crew pickup report from a tenant's "Crew Pickup Form" records. Generate runs a capped
 * search, keeps only passed or completed forms and passes them to ConvertToReportData. That method
 * keeps the latest form per work order and, for each order, looks up the related inspection forms
 * and their assets to build one status row per asset. It also loads theme logos, tenant
 * page-number settings, the user's date format and one storage access token that every image URL
 * shares. The finished model is wrapped in a data source and rendered through the inherited Report
 * against the CrewPickupReport.docx template.
 */
using IdentityModel.OidcClient;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.CrewPickup
{
    public class CrewPickupReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ICrewPickupReportDomainService
    {
        /// <summary>
        /// Name under which the model is registered in the report data source built by Generate.
        /// </summary>
        const string dataSourceName = "CrewPickupReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Copied from the input parameters on every Generate call.
        /// </summary>
        private int TimeZoneOffset;

        public CrewPickupReportDomainService(
            IApplicationContext applicationContext,
            IReport report,
            IFormDomainService formDomainService,
            IAssetDomainService assetDomainService,
            IFileDomainService fileDomainService,
            IThemeDomainService themeDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService,
            IUserPreferencesDomainService userPreferencesDomainService,
            ICurrentUser currentUser) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Read by Generate through the inherited property when the document is rendered.
            TemplateFileName = "CrewPickupReport.docx";
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            // Supplies FileRepositoryBaseUrl, the base of every logo and signature URL this
            // service builds.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
        }

        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            TimeZoneOffset = inputParameter.TimeZoneOffset;

            int pageSizeLimit = 5000;
            var searchExpression = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchExpression.AddItem("reportTitle", SearchCriteriaOperation.Equal, "Crew Pickup Form");
            searchExpression.PageNumber = 1;
            // Asking for one more than the limit lets the length check detect overflow without a
            // separate count: 5001 results reject the report, while exactly 5000 pass.
            searchExpression.PageSize = pageSizeLimit + 1;
            IForm[] forms = await _formDomainService.Search(tenantId, searchExpression, true, inputParameter.SearchAssetCurrentState);

            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // The status filter runs after the size check, so forms of any status count toward the
            // 5000 cap, but only Pass or Completed forms reach the report.
            CrewPickupReportModel reportData = await ConvertToReportData(tenantId, forms.Where(x => x.Status == FormStatus.Pass || x.Status == FormStatus.Completed || x.Status == FormStatus.Completed).ToArray(), inputParameter.ReportTemplateId);
            ReportDataSource reportDataSource = ReportDataSource.CreateNew(CrewPickupReportDomainService.dataSourceName, inputParameter, reportData);
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new[] { reportDataSource });
        }

        /// <summary>
        /// Maps a form status onto a report check column: true for Pass or Completed, false for
        /// every other status.
        /// </summary>
        private bool CheckStatus(FormStatus status)
        {
            return status == FormStatus.Pass || status == FormStatus.Completed;
        }

        private async Task<CrewPickupReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId)
        {
            // Titles of the inspection forms searched for each work order; the same strings are
            // matched by name when the per-asset flags are set.
            string[] reportTitles = new string[] { "Assembly / Disassembly", "Pressure Test", "Visual Inspection", "Wall Thickness Inspection", "Final Inspection" };
            IUserPreferences userPreferences = await _userPreferencesDomainService.GetPreferences();
            string dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
            // One token is generated per report and reused for all header, footer and signature
            // URLs.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            // An explicit template id takes priority over the tenant default. If neither matches,
            // reportTemplate is null and the report has no logos.
            ReportTemplate reportTemplate = !string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            CrewPickupReportModel reportData = new CrewPickupReportModel()
            {
                HeaderImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken) : null,
                FooterImage = reportTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken) : null,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            // Header data is built first, so an empty input still yields a model with logos and
            // page settings but no form entries.
            if (forms == null || forms.Length == 0)
            {
                return reportData;
            }

            List<CrewPickupReportModelForm> crewPickupReportModelForms = new List<CrewPickupReportModelForm>();

            // Sorting by completion date ascending, then taking the last form of each group, keeps
            // the most recently completed form per order; orders are grouped after trimming and
            // lowercasing, so "WO-1 " completed on day 3 and "wo-1" completed on day 5 collapse to
            // the day-5 form.
            var formByOrder = forms.OrderBy(x => x.CompletedDate).GroupBy(x => x.Order.Trim().ToLower()).Select(x => x.LastOrDefault());

            foreach (IForm form in formByOrder)
            {
                CrewPickupReportModelForm crewPickupModelForm = new CrewPickupReportModelForm();

                SearchCriteria<Form> criteria = new SearchCriteria<Form>();
                // The asset filter lists the asset numbers of every input form, not just this one;
                // the order criterion is what narrows results to this work order.
                criteria.AddItem("asset.number", SearchCriteriaOperation.In, forms.Select(c => c.Asset.Number).ToArray());
                criteria.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
                criteria.AddItem("order", SearchCriteriaOperation.Equal, form.Order);
                // The value passed is six months before this form's completion date; reading
                // CompletedDate.Value throws InvalidOperationException when the form has no
                // completion date.
                criteria.AddItem("completedDate", SearchCriteriaOperation.Between, form.CompletedDate.Value.AddMonths(-6));

                IForm[] searchedForm = await _formDomainService.Search(tenantId, criteria, true, false);

                // Within each asset, forms are grouped by name and the newest completed one is
                // kept, so each flag reflects the latest form of that type; asset groups follow
                // the order of each asset's newest created form.
                var specificFormsGroup = searchedForm.OrderByDescending(x => x.CreatedDate).GroupBy(x => x.Asset.Id)
                    .Select(x => new { Id = x.Key, Forms = x.OrderByDescending(c => c.CompletedDate).GroupBy(c => c.Name).Select(c => c.FirstOrDefault()) });

                List<CrewPickupSpecificForm> crewPickupSpecificForms = new List<CrewPickupSpecificForm>();
                // Each asset is fetched once for the whole order; the First lookup below throws if
                // an id is not returned.
                var assets = await _assetDomainService.GetByIds(tenantId, specificFormsGroup.Select(c => c.Id).Distinct().ToArray(), true, false, false);
                foreach (var assetForm in specificFormsGroup)
                {
                    CrewPickupSpecificForm crewPickupSpecificForm = new CrewPickupSpecificForm();
                    var asset = assets.First(x => x.Id.Equals(assetForm.Id));
                    foreach (IForm specificForm in assetForm.Forms)
                    {
                        // A flag keeps its default value when the asset has no form with that
                        // name.
                        if (specificForm.Name.Equals("Assembly / Disassembly"))
                        {
                            crewPickupSpecificForm.ASYDIS = CheckStatus(specificForm.Status);
                        }

                        if (specificForm.Name.Equals("Pressure Test"))
                        {
                            crewPickupSpecificForm.PT = CheckStatus(specificForm.Status);
                        }

                        if (specificForm.Name.Equals("Visual Inspection"))
                        {
                            crewPickupSpecificForm.VIS = CheckStatus(specificForm.Status);
                        }

                        if (specificForm.Name.Equals("Wall Thickness Inspection"))
                        {
                            crewPickupSpecificForm.UT = CheckStatus(specificForm.Status);
                        }

                        if (specificForm.Name.Equals("Final Inspection"))
                        {
                            crewPickupSpecificForm.Final = CheckStatus(specificForm.Status);
                        }
                    }
                    crewPickupSpecificForm.SerialNumber = asset.SerialNumber;
                    crewPickupSpecificForm.PartNumber = asset.PartNumber;
                    crewPickupSpecificForm.Description = asset.Description;
                    if (asset.Manufacturer != null)
                    {
                        crewPickupSpecificForm.Manufacturer = asset.Manufacturer.Name;
                    }

                    crewPickupSpecificForms.Add(crewPickupSpecificForm);
                }

                // Distinct owner and location names are joined with ", ", for example two owners A
                // and B give "A, B".
                IEnumerable<string> customers = assets.Select(x => x.Owner.Name).Distinct();
                IEnumerable<string> locations = assets.Select(x => x.Location.Name).Distinct();

                // Select never returns null, so only the Any check matters: with no assets,
                // Customer and Location stay unset.
                if (customers != null && customers.Any())
                {
                    crewPickupModelForm.Customer = string.Join(", ", customers);
                }

                if (locations != null && locations.Any())
                {
                    crewPickupModelForm.Location = string.Join(", ", locations);
                }

                crewPickupModelForm.WO = form.Order;
                // Quantity is the number of distinct assets returned for this order.
                crewPickupModelForm.Quantity = assets.Count();
                crewPickupModelForm.CrewPickupSpecificForm = crewPickupSpecificForms.ToArray();

                // The sign-off section is found by a case-insensitive substring match; without
                // one, the signature fields stay unset.
                FormSection formSection = form.FormSections.Where(x => x.Name.Contains("sign-off", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                if (formSection != null)
                {
                    var repSignature = SafetyReportUtils.GetSignatureByFormFieldName(formSection, "Rep Signature");

                    // Fallback: forms sharing this exact order string are walked from newest
                    // completion onward until one has a rep signature or the list runs out;
                    // formSection then belongs to the last form checked, so SignatureDate comes
                    // from that same form.
                    if (repSignature == null || repSignature.InternalName == null)
                    {
                        var previousOrdersForm = forms.Where(x => x.Order.Equals(form.Order)).OrderByDescending(x => x.CompletedDate).ToArray();
                        int orderIndex = 0;
                        do
                        {
                            formSection = previousOrdersForm[orderIndex].FormSections.Where(x => x.Name.Contains("sign-off", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                            repSignature = SafetyReportUtils.GetSignatureByFormFieldName(formSection, "Rep Signature");
                            orderIndex++;
                        } while (previousOrdersForm.Count() > orderIndex && (repSignature == null || repSignature.InternalName == null));
                    }
                    // No signature found anywhere yields an empty string rather than null.
                    crewPickupModelForm.Signature = repSignature != null && repSignature.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, repSignature.InternalName, sasToken) : String.Empty;
                    crewPickupModelForm.SignatureDate = SafetyReportUtils.GetFormatedDateByFormFieldName(formSection, "Date", dateFormat);
                }

                // The row date is taken from the kept form's completion date in the user's format.
                crewPickupModelForm.Date = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateFormat) : string.Empty;

                crewPickupReportModelForms.Add(crewPickupModelForm);
            }
            if (crewPickupReportModelForms.Any())
            {
                // Only the final entry is flagged as the last page.
                crewPickupReportModelForms.Last().LastPage = true;
            }
            reportData.CrewPickupReportModelForm = crewPickupReportModelForms.ToArray();

            return reportData;
        }
    }
}
