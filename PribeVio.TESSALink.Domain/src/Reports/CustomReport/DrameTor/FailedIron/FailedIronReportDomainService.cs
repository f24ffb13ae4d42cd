/*
 * Builds a report of completed forms, one row per asset, and renders it through the shared report
 * engine using the "FailedIronReport.docx" template. Generate searches for completed forms and
 * refuses result sets over 5000. It then hands the forms to ConvertToReportData, which keeps each
 * asset's newest form and fills in asset, manufacturer and comment-field details. Generate stores
 * the caller's time-zone offset in an instance field before conversion reads it, so one instance
 * should not serve overlapping calls.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.FailedIron
{
    /// <summary>
    /// Report service whose single data source, named by dataSourceName, carries the
    /// FailedIronReportModel to the Word template.
    /// </summary>
    public class FailedIronReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IFailedIronReportDomainService
    {
        private const string dataSourceName = "FailedIronReport";
        private readonly IFormDomainService _formDomainService;
        private readonly IAssetDomainService _assetDomainService;
        readonly IFileDomainService _fileDomainService;
        readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IManufacturerDomainService _manufacturerDomainService;
        private readonly ApplicationOptions _applicationOptions;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Offset in minutes taken from the current Generate call and subtracted from each form's
        /// completed date.
        /// </summary>
        private int TimeZoneOffset;
        public FailedIronReportDomainService(IApplicationContext applicationContext, IReport report, IFormDomainService formDomainService, IAssetDomainService assetDomainService,
            IFileDomainService fileDomainService, IThemeDomainService themeDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService,
             IManufacturerDomainService manufacturerDomainService, IUserPreferencesDomainService userPreferencesDomainService, ICurrentUser currentUser)
             : base(applicationContext, report, fileDomainService, currentUser)
        {
            TemplateFileName = "FailedIronReport.docx";
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _manufacturerDomainService = manufacturerDomainService ?? throw new TESSALinkException(nameof(manufacturerDomainService));
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));

        }
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            var pageSizeLimit = 5000;
            var searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            // Only completed forms are reported, whatever status filters the shared search
            // expression built.
            searchCriteria.AddItem("status", SearchCriteriaOperation.Equal, (FormStatus)FormStatus.Completed);
            searchCriteria.PageNumber = 1;
            // Requesting one row more than the limit lets the length check below detect an
            // oversized result from a single page: 5001 returned forms means more than 5000 exist.
            searchCriteria.PageSize = pageSizeLimit + 1;
            var forms = await _formDomainService.Search(tenantId, searchCriteria, true, inputParameter.SearchAssetCurrentState);

            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }
            // The completed-date range is passed separately so the report header can show it,
            // formatted by the user's preference.
            var reportData = await ConvertToReportData(tenantId, forms, inputParameter.ReportTemplateId, inputParameter.CompletedDateStart, inputParameter.CompletedDateEnd);

            var dataSources = new IReportDataSource[] {
                ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData) };
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, dataSources);
        }
        private async Task<FailedIronReportModel> ConvertToReportData(string tenantId, IForm[] forms, string reportTemplateId, DateTime? startDate, DateTime? finishDate)
        {
            var userPreference = await _userPreferencesDomainService.GetPreferences();
            var dateTimeFormatPreference = SafetyReportUtils.GetDateTimeFormatPreference(userPreference.DateFormatPreference);
            var listForms = new List<FailedIronReportModelForm>();
            // One SAS token is generated per report and reused for both the header and footer
            // image URLs.
            var token = UnitOfWork.GetFileRepository<File>().GenerateSasToken(null);
            var theme = await _themeDomainService.GetCurrent(tenantId);
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            // With no template id the theme's default template is used, otherwise the one whose Id
            // matches; if neither exists, both images stay null.
            var template = string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate) : theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId));

            var model = new FailedIronReportModel
            {
                HeaderImage = template != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, template.ReportHeaderLogo.InternalName, token) : null,
                FooterImage = template != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, template.ReportFooterLogo.InternalName, token) : null,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages,
                StartDate = startDate == null ? string.Empty : startDate.Value.ToString(dateTimeFormatPreference),
                FinishDate = finishDate == null ? string.Empty : finishDate.Value.ToString(dateTimeFormatPreference),
                Location = string.Join(", ", forms.Select(x => x.Asset.Location.Name).Distinct())
            };
            if (forms == null || forms.Length == 0)
                return model;
            // Sorting newest-first before GroupBy matters because GroupBy keeps source order
            // inside each group, so FirstOrDefault picks each asset's latest form. For example,
            // forms for one asset created on day 1 and day 5 yield only the day 5 form. Groups
            // also come out in order of each asset's newest form.
            var orderedForms = forms.OrderByDescending(x => x.CreatedDate).GroupBy(
                x => x.Asset.Id
            ).Select(
                x => x.FirstOrDefault()
            );
            foreach (var form in orderedForms)
            {
                var row = new FailedIronReportModelForm();
                // Each row triggers its own asset lookup, so report time grows with the number of
                // distinct assets.
                var asset = await _assetDomainService.GetById(tenantId, form.Asset.Id);
                row.WO = form.Order;
                row.Number = asset.Number;
                row.Serial = asset.SerialNumber;
                row.Description = asset.Description;
                row.FailedFormTemplate = form.Name;
                // Subtracting the offset converts the stored time for display. For example, an
                // offset of 300 moves 14:00 back to 09:00, and an offset of -60 moves it forward
                // to 15:00.
                row.DateFormFailed = form.CompletedDate == null ? string.Empty : form.CompletedDate.Value.AddMinutes(-1 * TimeZoneOffset).ToString(dateTimeFormatPreference);

                // Manufacture stays unset for assets without a manufacturer, and becomes null if
                // the lookup returns nothing.
                if (asset.Manufacturer != null)
                {
                    var failedItem = row;
                    var manufacturer = await _manufacturerDomainService.GetById(asset.Manufacturer.Id);
                    failedItem.Manufacture = manufacturer?.Name;
                    failedItem = null;
                }
                // Any section with a field whose trimmed name contains "comment" in any letter
                // case supplies the fail reason from its first such field. Later matching sections
                // overwrite earlier ones, so the last matching section wins.
                foreach (var section in form.FormSections)
                {
                    if (section.FormFields.Where(x => x.Name.Trim().Contains("comment", StringComparison.InvariantCultureIgnoreCase)).Any())
                    {
                        var failedItem = row;
                        failedItem.FailReason = SafetyReportUtils.RemoveEscape(section.FormFields.Where(x => x.Name.Trim().Contains("comment", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Value?.ToString());
                        failedItem = null;
                    }
                }

                listForms.Add(row);
            }
            // The final row is flagged so the template can treat it as the end of the list; an
            // empty list gets no flag.
            if (listForms.Any())
            {
                listForms.Last().LastPage = true;
            }
            // The rows replace the model's array only after every asset has been processed; the
            // header fields were already set above.
            model.FailedIronReportModelForm = listForms.ToArray();
            return model;
        }
    }
}
