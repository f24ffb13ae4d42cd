/*
 * Produces a PDF report of assets that have periodic schedules, with one row per qualifying
 * schedule, sorted by due date. Generate drives the flow: it builds the search criteria, fetches
 * and status-resolves the assets, filters them in memory, loads the theme images and form
 * templates, then shapes the report model. Generate stores the caller's time zone offset in a
 * field before calling ConvertToReportData, which uses that field for the report date and for each
 * due date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.Domain.Reports.Safety.PeriodicAssetsReport
{
    public sealed class PeriodicAssetsReportDomainService : ReportDomainService<IPeriodicAssetsReportInputParameters>, IPeriodicAssetsReportDomainService
    {
        /// <summary>
        /// Name under which Generate passes the input parameters and model to the report engine as
        /// its single data source.
        /// </summary>
        private const string dataSourceName = "PeriodicAssetsReport";

        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormTemplateDomainService _templateDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        private ILocationDomainService _locationDomainService;
        /// <summary>
        /// Minutes subtracted from UTC times when formatting. Generate sets it from the input
        /// parameters, so it must run before ConvertToReportData reads it.
        /// </summary>
        private int TimeZoneOffset;

        public PeriodicAssetsReportDomainService(IApplicationContext applicationContext
            , IReport report
            , IAssetDomainService assetDomainService
            , ICurrentUser currentUser
            , IThemeDomainService themeDomainService
            , IFormTemplateDomainService templateDomainService
            , ITenantPreferencesDomainService tenantPreferencesDomainService
            , Ignite.Domain.Files.IFileDomainService fileDomainService
            , IUserPreferencesDomainService userPreferencesDomainService
            , ILocationDomainService locationDomainService)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Word template that the report engine fills and renders to PDF in Generate.
            this.TemplateFileName = "PeriodicAssetsReport.docx";

            _assetDomainService = assetDomainService ?? throw new TESSALinkException("assetDomainService");
            _themeDomainService = themeDomainService ?? throw new TESSALinkException("themeDomainService");
            _templateDomainService = templateDomainService ?? throw new TESSALinkException("templateDomainService");
            _currentUser = currentUser;
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException("tenantPreferencesDomainService");
            _locationDomainService = locationDomainService ?? throw new TESSALinkException("locationDomainService");
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException("userPreferencesDomainService");
        }

        /// <summary>
        /// The order matters: the server-side search only narrows by schedules, tags, owner and
        /// location, and the due status, asset status and template filters are then applied to the
        /// returned array.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, IPeriodicAssetsReportInputParameters inputParameter)
        {
            //Building Search criteria
            SearchCriteria<Model.Assets.Asset> criteria = await BuildSearchExpression(inputParameter);

            TimeZoneOffset = inputParameter.TimeZoneOffset;

            //Getting the records for report 
            IAsset[] assets = await _assetDomainService.Search(tenantId, criteria, true, false, false, false);
            // Scheduler status is resolved before AddCustomFilters because that method filters on
            // each schedule's DueStatus.
            assets = await _assetDomainService.ResolveSchedulerStatus(assets);
            // Custom Filters
            assets = this.AddCustomFilters(inputParameter, assets);

            //Get the header and footer images
            var headerImage = await _themeDomainService.GetCurrentBase64ReportHeader(tenantId);
            var footerImage = await _themeDomainService.GetCurrentBase64ReportFooter(tenantId);

            // Templates are loaded once and passed down, so ConvertToReportData can look up
            // template names and map a form type to template ids without further calls.
            IFormTemplate[] templates = await _templateDomainService.GetAll(tenantId, true);

            //Converting the entity to Report data
            PeriodicAssetsReportModel model = await ConvertToReportData(tenantId, _currentUser.Name, assets, headerImage, footerImage, inputParameter, templates);

            ReportDataSource[] dataSources =
            {
                ReportDataSource.CreateNew(dataSourceName, inputParameter, model)
            };

            return await Report.Generate(tenantId, TemplateFileName, ReportOutputFormat.pdf, dataSources);
        }

        /// <summary>
        /// With no Status values, only Active assets are kept. When Status mixes enum names and
        /// custom status ids, only the enum names are applied and the custom ids are ignored.
        /// </summary>
        private IAsset[] AddCustomFilters(IPeriodicAssetsReportInputParameters inputParameter, IAsset[] assets)
        {
            if (inputParameter.DueStatus != null && inputParameter.DueStatus.Length > 0)
            {
                // An asset passes if at least one schedule's DueStatus name is in the list. Its
                // individual schedules are filtered again per row in ConvertToReportData.
                assets = assets.Where(n => n.Schedules.Any(x => inputParameter.DueStatus.Contains(x.DueStatus.ToString()))).ToArray();
            }

            if (inputParameter.Status != null && inputParameter.Status.Any())
            {
                // Values that name an AssetStatusType member are split from the rest, which are
                // treated as custom status ids.
                var statuses = inputParameter.Status.Where(n => Enum.IsDefined(typeof(AssetStatusType), n)).ToArray();
                var customStatuses = inputParameter.Status.Where(n => !Enum.IsDefined(typeof(AssetStatusType), n)).ToArray();
                if (statuses.Any())
                {
                    assets = assets.Where(c => statuses.Contains(c.CurrentStatus.ToString())).ToArray();
                }
                else if (customStatuses.Any())
                {
                    assets = assets.Where(c => customStatuses.Contains(c.CustomStatusId)).ToArray();
                }
            }
            else
            {
                assets = assets.Where(c => c.CurrentStatus == AssetStatusType.Active).ToArray();
            }

            return assets;
        }

        /// <summary>
        /// Every search requires a non-null, non-empty schedules collection. Tag, owner and
        /// location filters are added only when the matching inputs are supplied.
        /// </summary>
        private async Task<SearchCriteria<Model.Assets.Asset>> BuildSearchExpression(IPeriodicAssetsReportInputParameters inputParameter)
        {
            SearchCriteria<Model.Assets.Asset> criteria = SearchCriteria<Model.Assets.Asset>.CreateNew();

            // Not null and not empty
            criteria.AddItem("schedules", SearchCriteriaOperation.IsNotNull, null);
            criteria.AddItem("schedules", SearchCriteriaOperation.NotEqual, new Model.Assets.AssetSchedule[] { });

            if (inputParameter.Tags != null && inputParameter.Tags.Length > 0)
            {
                criteria.AddItem("tagIds", SearchCriteriaOperation.In, inputParameter.Tags.Select(n => n.TagId).ToArray());
            }

            // The owner filter is added only if at least one owner has an Id. The location filter
            // is nested inside it, so a location without an owner is not applied.
            if (inputParameter.Owners != null && inputParameter.Owners.Where(n => n.Id != null).Any())
            {
                criteria.AddItem("ownerId", SearchCriteriaOperation.In, inputParameter.Owners.Select(n => n.Id).ToArray());
                if (inputParameter.Location != null)
                {
                    // Case location is selected
                    if (inputParameter.IncludeSublocations.HasValue && inputParameter.IncludeSublocations.Value)
                    {
                        // Case location is selected & sublocation are include 
                        var locations = await this._locationDomainService.GetAllChildren(inputParameter.Owners.First().Id, inputParameter.Location.Id);
                        criteria.AddItem("locationId", SearchCriteriaOperation.In, locations.Select(n => (n as Model.Locations.Location).Id).ToArray());
                    }
                    else
                    {
                        // Case location is selected & sublocations are not include 
                        criteria.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameter.Location.Id);
                    }
                }
            }


            return criteria;
        }

        /// <summary>
        /// Resolves the date formats, then flattens assets into rows. For example, an asset with
        /// three schedules that all pass the filters yields three rows.
        /// </summary>
        private async Task<PeriodicAssetsReportModel> ConvertToReportData(string tenantId, string userName, IAsset[] assets, string headerImage, string footerImage, IPeriodicAssetsReportInputParameters inputParameter, IFormTemplate[] templates)
        {
            IUserPreferences userPreferences;
            // Without a UserId, the current user's preferences are used. With one, a failed lookup
            // falls back to M/d/yyyy formats so the report can still be produced.
            if (inputParameter.UserId == null)
            {
                userPreferences = await this._userPreferencesDomainService.GetPreferences();
            }
            else
            {
                try
                {
                    userPreferences = await this._userPreferencesDomainService.GetPreferences(tenantId, inputParameter.UserId);
                }
                catch
                {
                    userPreferences = new UserPreferences().SetDateFormat(new DateFormatPreference { GeneralDateFormat = "M/d/yyyy", KendoDateFormat = "M/d/yyyy" });
                }
            }

            // Presumably "MM/dd/yyyy" is the default used when the preference holds no format.
            var dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            var dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");


            // Getting the tenant preferences
            ITenantPreferences tenantPreferences = await this._tenantPreferencesDomainService.GetByTenant(tenantId);

            PeriodicAssetsReportModel model = new PeriodicAssetsReportModel
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = DateTime.UtcNow.AddMinutes(-TimeZoneOffset).ToString(dateTimeFormat),
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            // An empty list means no template filter. A specific FormTemplate takes precedence
            // over FormType.
            var templateIds = new List<string>();

            if (inputParameter.FormTemplate != null)
            {
                templateIds.Add(inputParameter.FormTemplate.Id);
            }
            else if (inputParameter.FormType != null)
            {
                // Maps the chosen form type to every loaded template of that type.
                templateIds = templates.Where(n => n.FormTypeId == inputParameter.FormType.Id).Cast<Model.FormTemplates.FormTemplate>().Select(n => n.Id).ToList();
            }

            // Drops assets that have no schedule for the selected templates. The per-schedule
            // check below still excludes that asset's other schedules.
            assets = assets.Where(a => !templateIds.Any() || a.Schedules.Any(s => templateIds.Contains(s.TemplateId))).ToArray();

            var assetList = new List<PeriodicAssetsReportDetail>();
            foreach (Model.Assets.IAsset asset in assets)
            {
                List<AssetSchedule> schedules = new List<AssetSchedule>();
                // Repeats the due status filter per schedule, so only matching schedules become
                // rows, not every schedule of a matching asset.
                if (inputParameter.DueStatus != null && inputParameter.DueStatus.Any())
                {
                    schedules = asset.Schedules.Where(x => inputParameter.DueStatus.Contains(x.DueStatus.ToString())).ToList();
                }
                else
                {
                    schedules = asset.Schedules.ToList();
                }

                // Schedules without a frequency object, or without a frequency type or unit,
                // produce no row.
                foreach (AssetSchedule schedule in schedules.Where(n => n.Frequency != null && n.Frequency.Type.HasValue && n.Frequency.Unit.HasValue && (!templateIds.Any() || templateIds.Contains(n.TemplateId))))
                {
                    // SingleOrDefault yields null when no template matches, which becomes an empty
                    // name. It throws if two templates share the same Id.
                    var formTemplate = templates.SingleOrDefault(x => (x as Model.FormTemplates.FormTemplate).Id == schedule.TemplateId);
                    PeriodicAssetsReportDetail detail = new PeriodicAssetsReportDetail
                    {
                        AssetNumber = asset.Number,
                        Tags = asset.Tags != null && asset.Tags.Length > 0 ? asset.Tags.Select(n => n.Name).ToArray() : new string[] { },
                        Description = asset.Description,
                        Latitude = asset.Latitude,
                        Longitude = asset.Longitude,
                        Location = asset.Location != null ? asset.Location.Name : string.Empty,
                        ModelNumber = asset.ModelNumber,
                        Owner = (asset.Owner != null) ? asset.Owner.Name : string.Empty,
                        SerialNumber = asset.SerialNumber,
                        DueDate = schedule.DueDate.AddMinutes(-1 * TimeZoneOffset).ToString(dateFormat),
                        DueDateDateTime = schedule.DueDate,
                        DueStatus = schedule.DueStatus,
                        FormTemplate = formTemplate != null ? formTemplate.Name : string.Empty
                    };
                    assetList.Add(detail);
                }

            }

            //Sort by due date
            model.AssetList = assetList.OrderBy(n => n.DueDateDateTime).ToArray();

            return model;
        }
    }
}
