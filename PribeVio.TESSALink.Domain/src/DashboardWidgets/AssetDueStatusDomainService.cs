/*
 * Builds the out-of-service due-status widget, made of a summary count per due status, a detailed
 * count per status, owner and location, and a total. The live Generate computes all three from an
 * asset array and treats a missing NextDueStatus as Current. The stored Generate reads the
 * dashboard's saved result, deserializes the widget's Data and, when owner or location filters are
 * given, narrows the detailed rows. When asked, it first widens the locations to their children
 * through the location service. It then rebuilds the summary and total from the rows that remain.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Dashboards;
using PribeVio.TESSALink.Model.Locations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    public class AssetDueStatusDomainService : DomainService, IAssetDueStatusDomainService
    {
        #region Fields

        private readonly IDashboardResultDomainService _dashboardResultDomainService;
        private readonly ILocationDomainService _locationDomainService;

        #endregion Fields

        #region Constructor

        public AssetDueStatusDomainService(
            IApplicationContext applicationContext,
            IDashboardResultDomainService dashboardResultDomainService,
            ILocationDomainService locationDomainService)
            : base(applicationContext)
        {
            // Both services are required, and a null one throws TESSALinkException with the
            // parameter name when the service is built.
            this._dashboardResultDomainService = dashboardResultDomainService ?? throw new TESSALinkException(nameof(dashboardResultDomainService));
            this._locationDomainService = locationDomainService ?? throw new TESSALinkException(nameof(locationDomainService));
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Only assets whose CurrentStatus is OutOfService are counted, and only statuses that
        /// occur appear as series, so an empty or all-in-service input gives empty arrays and a
        /// TotalCount of 0. Series names come from the enum's ToString, which the stored path later
        /// groups and colors by.
        /// </summary>
        public DashboardWidgetResult<int> Generate(IAsset[] assets)
        {
            // include 3 series, current, due and overdue
            DashboardWidgetData<int>[] dashboardWidgetData = assets.Where(n =>  n.CurrentStatus == AssetStatusType.OutOfService)
                                                    .GroupBy(n => n.NextDueStatus.HasValue ? n.NextDueStatus : DueStatus.Current)
                                                    .Select(n => new DashboardWidgetData<int>
                                                    {
                                                        Series = n.Key.ToString(),
                                                        Value = n.Count(),
                                                        SerieColor = GetDueStatusColor(n.Key)
                                                    }).ToArray();

            // The anonymous-type key splits rows by equal status, owner and location together. For
            // example, two Due assets of one owner at different locations give two detailed rows
            // of Value 1, while the summary shows one Due row of Value 2.
            DashboardWidgetDataDetailed<int>[] dashboardWidgetDataDetailed = assets.Where(n => n.CurrentStatus == AssetStatusType.OutOfService)
                                                        .GroupBy(n => new { Status = n.NextDueStatus.HasValue ? n.NextDueStatus : DueStatus.Current, OwnerId = n.OwnerId, LocationId = n.LocationId })
                                                        .Select(n => new DashboardWidgetDataDetailed<int>
                                                        {
                                                            Series = n.Key.Status.ToString(),
                                                            Value = n.Count(),
                                                            SerieColor = GetDueStatusColor(n.Key.Status),
                                                            LocationId = n.Key.LocationId,
                                                            OwnerId = n.Key.OwnerId,
                                                        }).ToArray();


            // TotalCount equals the sum of the summary values, because every out-of-service asset
            // falls into exactly one status group.
            DashboardWidgetResult<int> dashboardWidgetResult = new DashboardWidgetResult<int>
            {
                DashboardWidgetData = dashboardWidgetData,
                DashboardWidgetDataDetailed = dashboardWidgetDataDetailed,
                TotalCount = assets.Where(n => n.CurrentStatus == AssetStatusType.OutOfService).Count()
            };

            return dashboardWidgetResult;
        }

        public async Task<DashboardWidgetResult<int>> Generate(string tenantId, string dashboardId, string widgetId, DashboardInputParameters dashboardInputParameters)
        {
            // get the widget
            IDashboardResult dashboardResult = await _dashboardResultDomainService.GetByDashboardId(tenantId, dashboardId);

            if (dashboardResult != null)
            {
                var widget = dashboardResult.WidgetsResult.FirstOrDefault(n => n.WidgetId == widgetId);
                if (widget != null)
                {
                    DashboardWidgetResult<int> widgetData = JsonConvert.DeserializeObject<DashboardWidgetResult<int>>(widget.Data.ToString());
                    // Filtering needs both the parameters and the saved detailed rows; otherwise
                    // the saved summary and total are returned as stored.
                    if (dashboardInputParameters != null && widgetData.DashboardWidgetDataDetailed != null)
                    {
                        // Stays empty unless the owner or location step replaces it, and it is
                        // read only when the summary is rebuilt below.
                        DashboardWidgetDataDetailed<int>[] dashboardWidgetDataDetailedByFilter = Array.Empty<DashboardWidgetDataDetailed<int>>();
                        // filter data by owner
                        if (!string.IsNullOrEmpty(dashboardInputParameters.OwnerId))
                        {
                            dashboardWidgetDataDetailedByFilter = widgetData.DashboardWidgetDataDetailed.Where(x => x.OwnerId == dashboardInputParameters.OwnerId).ToArray();
                        }

                        // filter data by location
                        if (dashboardInputParameters.LocationIds != null && dashboardInputParameters.LocationIds.Any())
                        {
                            // Copies the requested ids into a new list, so adding child ids leaves
                            // the caller's parameters unchanged.
                            List<string> locationsToFilter = dashboardInputParameters.LocationIds.ToList(); 

                            if (dashboardInputParameters.IncludeSublocations) 
                            {
                                // search child locations
                                ILocation[] parentlocations = await this._locationDomainService.GetAllChildrenByMultipleIds(dashboardInputParameters.OwnerId, dashboardInputParameters.LocationIds);
                                // Duplicate ids do no harm, because the match below only asks
                                // whether any id equals the row's LocationId.
                                locationsToFilter.AddRange(parentlocations.Select(n => n.Id)); 
                            }

                            // The location filter runs over the owner-filtered set when an owner
                            // is given, otherwise over all detailed rows.
                            dashboardWidgetDataDetailedByFilter = (string.IsNullOrEmpty(dashboardInputParameters.OwnerId) ? widgetData.DashboardWidgetDataDetailed : dashboardWidgetDataDetailedByFilter).Where(x => locationsToFilter.Any(n => n == x.LocationId)).ToArray(); 
                        }

                        // build the object
                        if (!string.IsNullOrEmpty(dashboardInputParameters.OwnerId) || (dashboardInputParameters.LocationIds != null && dashboardInputParameters.LocationIds.Any()))
                        {
                            // Rebuilds the summary by grouping the filtered rows on series name,
                            // summing their values and looking up the color by name. For example,
                            // rows Due/A/location 1 = 3, Due/A/2 = 2 and Overdue/B/1 = 4, filtered
                            // by owner A and location 1, leave one Due series of 3 and a
                            // TotalCount of 3.
                            widgetData.DashboardWidgetData =
                               dashboardWidgetDataDetailedByFilter.GroupBy(x => x.Series)
                               .Select(x => new DashboardWidgetData<int>
                               {
                                   Series = x.First().Series,
                                   SerieColor = GetDueStatusColor(x.First().Series),
                                   Value = x.Sum(n => n.Value)
                               }).ToArray();

                            // Replaces the stored total so that it matches the filtered summary,
                            // and an empty filter result gives 0.
                            widgetData.TotalCount = widgetData.DashboardWidgetData.Sum(x => x.Value);
                        }
                    }

                    return widgetData;
                }
            }

            // Without a saved result or a matching widget, a new default result is returned rather
            // than null.
            return new DashboardWidgetResult<int>();
        }

        #endregion Methods

        #region Private Methods 

        /// <summary>
        /// A null status falls to the default color, the same as Current.
        /// </summary>
        private string GetDueStatusColor(DueStatus? key)
        {
            switch (key)
            {
                case DueStatus.Overdue:
                    return "#a90329";
                case DueStatus.Due:
                    return "#c79121";
                case DueStatus.Current:
                default:
                    return "#739e73";
            }
        }

        /// <summary>
        /// Matches the enum names produced by ToString in the live path, so rebuilt series keep the
        /// colors they were given at generation, and any other name gets the Current color.
        /// </summary>
        private string GetDueStatusColor(string key)
        {
            switch (key)
            {
                case "Overdue":
                    return "#a90329";
                case "Due":
                    return "#c79121";
                case "Current":
                default:
                    return "#739e73";
            }
        }

        #endregion
    }
}
