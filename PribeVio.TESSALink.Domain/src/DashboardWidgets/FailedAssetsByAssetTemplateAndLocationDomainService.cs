/*
 * Produces a dashboard widget that counts failed forms per asset location and colors each count.
 * Generate loads the dashboard and widget and checks the current user's scopes. It then turns the
 * widget's stored JSON parameters and the dashboard input into form search criteria and searches
 * forms through the form service. Failed forms are grouped by asset location and joined to
 * location records for labels. The series is sorted by count before SetSerieColors runs, so
 * palette positions follow ascending counts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using PribeVio.Ignite;
using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Dashboards;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.Ignite.Search;
using Newtonsoft.Json.Linq;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    public class FailedAssetsByAssetTemplateAndLocationDomainService : DomainService, IFailedAssetsByAssetTemplateAndLocationDomainService
    {
        private readonly IDashboardDomainService _dashboardDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ILocationDomainService _locationDomainService;

        /// <summary>
        /// Each injected service is required; a null argument throws TESSALinkException carrying
        /// the parameter name.
        /// </summary>
        public FailedAssetsByAssetTemplateAndLocationDomainService(IApplicationContext applicationContext, IFormDomainService formDomainService, IDashboardDomainService dashboardDomainService,
            ILocationDomainService locationDomainService)
            : base(applicationContext)
        {
            _formDomainService = formDomainService ?? throw new TESSALinkException("formDomainService");
            _dashboardDomainService = dashboardDomainService ?? throw new TESSALinkException("dashboardDomainService");
            _locationDomainService = locationDomainService ?? throw new TESSALinkException("locationDomainService");
        }

        public async Task<DashboardWidgetResult<int>> Generate(string tenantId, string dashboardId, string widgetId, DashboardInputParameters dashboardInputParameters)
        {
            IDashboard dashboard = await _dashboardDomainService.GetById(tenantId, dashboardId);
            if (dashboard == null)
            {
                throw new TESSALinkNotFoundException($"Dashboard {dashboardId} for tenant id {tenantId} was not found.");
            }

            // Widget ids are matched within the loaded dashboard only; with duplicate ids, the
            // first match wins.
            DashboardWidget widget = dashboard.Widgets.FirstOrDefault(x => x.Id == widgetId);
            if (widget == null)
            {
                throw new TESSALinkNotFoundException($"Widget {widgetId} for dashboard {dashboardId} was not found.");
            }

            // A user lacking a required scope gets a null result rather than an exception, so
            // callers must handle null.
            if (!CheckPermissions(widget))
            {
                return null;
            }

            if (widget.Parameters == null)
            {
                throw new TESSALinkNotFoundException($"Missing parameters on widget {widgetId}.");
            }

            // Parameters are held as a JSON object and must be a JObject for this cast to succeed.
            FailedAssetsByAssetTemplateAndLocationParameters assetParameters = ((JObject)widget.Parameters).ToObject<FailedAssetsByAssetTemplateAndLocationParameters>();

            SearchCriteriaExpressionBuilder<Form> formSearchCriteriaBuilder = new SearchCriteriaExpressionBuilder<Form>();

            // With no template ids, no template criterion is added, so forms from every template
            // are searched.
            if (assetParameters.FormTemplateIds != null && assetParameters.FormTemplateIds.Any())
            {
                formSearchCriteriaBuilder.AddSearchCriteriaItem("formTemplateId", SearchCriteriaOperation.In, assetParameters.FormTemplateIds);
            }

            if (dashboardInputParameters.StartCompletedDate.HasValue)
            {
                // The start date is truncated to midnight, so the whole first day is included.
                formSearchCriteriaBuilder.AddSearchCriteriaItem("completedDate", SearchCriteriaOperation.GreaterThanOrEqual, dashboardInputParameters.StartCompletedDate.Value.Date);
            }

            if (dashboardInputParameters.EndCompletedDate.HasValue)
            {
                // Adding one day and truncating, with a strict less-than, includes the whole end
                // day. For example, an end value of 15:00 on some day becomes "before midnight at
                // the start of the next day".
                formSearchCriteriaBuilder.AddSearchCriteriaItem("completedDate", SearchCriteriaOperation.LessThan, dashboardInputParameters.EndCompletedDate.Value.AddDays(1).Date);
            }

            if (!string.IsNullOrEmpty(dashboardInputParameters.OrderNumber))
            {
                // IsOrderNumberExactMatch switches between equality and substring matching on the
                // order number.
                formSearchCriteriaBuilder.AddSearchCriteriaItem("order", dashboardInputParameters.IsOrderNumberExactMatch ? SearchCriteriaOperation.Equal : SearchCriteriaOperation.Contains, dashboardInputParameters.OrderNumber);
            }

            if (!string.IsNullOrEmpty(dashboardInputParameters.OwnerId))
            {
                formSearchCriteriaBuilder.AddSearchCriteriaItem("asset.owner.id", SearchCriteriaOperation.Equal, dashboardInputParameters.OwnerId);
            }

            if (dashboardInputParameters.LocationIds != null && dashboardInputParameters.LocationIds.Any())
            {
                List<string> locationsToFilter = dashboardInputParameters.LocationIds.ToList();
                // Child locations are added only when sublocations are requested. Distinct below
                // removes ids that appear both as a selected location and as a child.
                if (dashboardInputParameters.IncludeSublocations)
                {
                    ILocation[] children = await _locationDomainService.GetAllChildrenByMultipleIds(tenantId, dashboardInputParameters.LocationIds);
                    locationsToFilter.AddRange(children.Select(n => n.Id));
                }

                formSearchCriteriaBuilder.AddSearchCriteriaItem("asset.location.id",
                    SearchCriteriaOperation.In, locationsToFilter.Distinct().ToArray());
            }

            IForm[] forms = await _formDomainService.Search(tenantId, formSearchCriteriaBuilder.SearchCriteria);
            // Only forms with Fail status are counted. Each group yields one location id and the
            // number of failed forms with that id, not the number of distinct assets.
            var failedAssetsByLocation = forms.Where(x => x.Status == FormStatus.Fail)
                .GroupBy(x => x.Asset.Location.Id).Select(x => new { LocationId = x.Key, Count = x.Count() });

            string[] locationids = failedAssetsByLocation.Select(x => x.LocationId).Distinct().ToArray();
            // Location records are fetched with Tenant.Any rather than tenantId, and their tenant
            // names are shown in the series label.
            ILocation[] locations = await _locationDomainService.GetByIds(Tenant.Any, locationids);

            // This is an inner join, so a location id with no returned location record is dropped
            // from the series. Ascending order by count fixes which palette entry each series
            // receives.
            DashboardWidgetData<int>[] series = failedAssetsByLocation.Join(locations, x => x.LocationId, location => location.Id, (x, y) =>
                        new DashboardWidgetData<int>
                        {
                            Series = $"{y.Name} ({((DomainEntity)y).TenantName})",
                            Value = x.Count
                        }).OrderBy(n => n.Value).ToArray();

            series = SetSerieColors(series);

            DashboardWidgetResult<int> result = new DashboardWidgetResult<int>
            {
                DashboardWidgetData = series,
                TotalCount = forms.Where(n => n.Status == FormStatus.Fail).GroupBy(n => n.Asset.Number).Count()
            };

            return result;
        }

        /// <summary>
        /// Returns true only if the user holds the widget's own permission scope and every scope
        /// listed in DependsOn.
        /// </summary>
        private bool CheckPermissions(DashboardWidget widget)
        {
            if (!CurrentUser.HasScope(widget.Permission))
            {
                return false;
            }

            foreach (string dependsOn in widget.DependsOn)
            {
                if (!CurrentUser.HasScope(dependsOn))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Spreads the series evenly across a fixed palette by index. It writes SerieColor into the
        /// given elements and returns the same array.
        /// </summary>
        private DashboardWidgetData<int>[] SetSerieColors(DashboardWidgetData<int>[] series)
        {
            string[] colors = { "#ffccbb", "#ffcbba", "#fecaba", "#fecab9", "#fdc9b8", "#fdc8b7", "#fcc7b7", "#fcc6b6", "#fbc6b5", "#fbc5b4", "#fac4b4", "#fac3b3", "#fac2b2", "#f9c2b1", "#f9c1b1", "#f8c0b0", "#f8bfaf", "#f7beaf", "#f7beae", "#f6bdad", "#f6bcac", "#f5bbac", "#f5baab", "#f5baaa", "#f4b9a9", "#f4b8a9", "#f3b7a8", "#f3b6a7", "#f2b6a6", "#f2b5a6", "#f1b4a5", "#f1b3a4", "#f0b2a4", "#f0b2a3", "#f0b1a2", "#efb0a1", "#efafa1", "#eeaea0", "#eeae9f", "#edad9e", "#edac9e", "#ecab9d", "#ecaa9c", "#ebaa9b", "#eba99b", "#eba89a", "#eaa799", "#eaa699", "#e9a698", "#e9a597", "#e8a496", "#e8a396", "#e7a295", "#e7a294", "#e6a193", "#e6a093", "#e69f92", "#e59e91", "#e59e90", "#e49d90", "#e49c8f", "#e39b8e", "#e39a8e", "#e29a8d", "#e2998c", "#e1988b", "#e1978b", "#e1968a", "#e09689", "#e09588", "#df9488", "#df9387", "#de9286", "#de9285", "#dd9185", "#dd9084", "#dc8f83", "#dc8e83", "#dc8e82", "#db8d81", "#db8c80", "#da8b80", "#da8a7f", "#d98a7e", "#d9897d", "#d8887d", "#d8877c", "#d7867b", "#d7867a", "#d7857a", "#d68479", "#d68378", "#d58278", "#d58277", "#d48176", "#d48075", "#d37f75", "#d37e74", "#d27e73", "#d27d72", "#d27c72", "#d17b71", "#d17a70", "#d07a6f", "#d0796f", "#cf786e", "#cf776d", "#ce766d", "#ce766c", "#cd756b", "#cd746a", "#cd736a", "#cc7269", "#cc7268", "#cb7167", "#cb7067", "#ca6f66", "#ca6e65", "#c96e64", "#c96d64", "#c86c63", "#c86b62", "#c86a62", "#c76a61", "#c76960", "#c6685f", "#c6675f", "#c5665e", "#c5665d", "#c4655c", "#c4645c", "#c3635b", "#c3625a", "#c26259", "#c26159", "#c26058", "#c15f57", "#c15e57", "#c05e56", "#c05d55", "#bf5c54", "#bf5b54", "#be5a53", "#be5a52", "#bd5951", "#bd5851", "#bd5750", "#bc564f", "#bc564e", "#bb554e", "#bb544d", "#ba534c", "#ba524c", "#b9524b", "#b9514a", "#b85049", "#b84f49", "#b84e48", "#b74e47", "#b74d46", "#b64c46", "#b64b45", "#b54a44", "#b54a43", "#b44943", "#b44842", "#b34741", "#b34641", "#b34640", "#b2453f", "#b2443e", "#b1433e", "#b1423d", "#b0423c", "#b0413b", "#af403b", "#af3f3a", "#ae3e39", "#ae3e38", "#ae3d38", "#ad3c37", "#ad3b36", "#ac3a36", "#ac3a35", "#ab3934", "#ab3833", "#aa3733", "#aa3632", "#a93631", "#a93530", "#a93430", "#a8332f", "#a8322e", "#a7322d", "#a7312d", "#a6302c", "#a62f2b", "#a52e2b", "#a52e2a", "#a42d29", "#a42c28", "#a42b28", "#a32a27", "#a32a26", "#a22925", "#a22825", "#a12724", "#a12623", "#a02622", "#a02522", "#9f2421", "#9f2320", "#9f2220", "#9e221f", "#9e211e", "#9d201d", "#9d1f1d", "#9c1e1c", "#9c1e1b", "#9b1d1a", "#9b1c1a", "#9a1b19", "#9a1a18", "#9a1a17", "#991917", "#991816", "#981715", "#981615", "#971614", "#971513", "#961412", "#961312", "#951211", "#951210", "#95110f", "#94100f", "#940f0e", "#930e0d", "#930e0c", "#920d0c", "#920c0b", "#910b0a", "#910a0a", "#900a09", "#900908", "#900807", "#8f0707", "#8f0606", "#8e0605", "#8e0504", "#8d0404", "#8d0303", "#8c0202", "#8c0201", "#8b0101", "#8b0000" };

            // Returning early on an empty series also avoids dividing by zero when skip is
            // computed.
            if (series.Length == 0)
            {
                return series;
            }

            // Each series needs its own palette slot, so more series than palette entries cannot
            // be colored.
            if (series.Length > colors.Length)
            {
                throw new TESSALinkException("This data has too many series to draw a heap map chart");
            }

            // Integer division gives the stride between chosen palette entries. For example, with
            // a palette of 100 entries and 4 series, skip is 25.
            int skip = colors.Length / series.Length;

            for (int i = 0; i < series.Length; i++)
            {
                int index = 0;
                if (i > 0)
                {
                    // The first series takes entry 0, and series i takes entry (i+1)*skip-1. In
                    // the 4-series example, indexes are 0, 49, 74 and 99. The last index is at
                    // most series.Length*skip-1, which never exceeds the last palette position.
                    index = ((i + 1) * skip) - 1;
                }

                series[i].SerieColor = colors[index];
            }

            return series;
        }
    }
}
