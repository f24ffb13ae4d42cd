/*
 * Builds the equipment safety compliance widget by counting active assets by the due status of
 * their next schedule, and reads back a widget's stored result for a dashboard.
 */
using System.Linq;
using System.Threading.Tasks;

using PribeVio.Ignite;
using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    public class EquipmentSafetyComplianceDomainService : DomainService, IEquipmentSafetyComplianceDomainService
    {
        private readonly IDashboardResultDomainService _dashboardResultDomainService;

        public EquipmentSafetyComplianceDomainService(IApplicationContext applicationContext, IDashboardResultDomainService dashboardResultDomainService)
            : base(applicationContext)
        {
            // A missing dashboard result service fails construction with a TESSALinkException.
            _dashboardResultDomainService = dashboardResultDomainService ?? throw new TESSALinkException("dashboardResultDomainService");
        }

        /// <summary>
        /// Groups active assets by their next-due status. Inactive assets are excluded from both
        /// the series and the total.
        /// </summary>
        public DashboardWidgetResult<int> Generate(IAsset[] assets)
        {
            // Null and Due both fold into Current, labelled Compliant, while other statuses keep
            // their own series. For example, three Current, one Due, two Overdue and one Inactive
            // asset give Compliant 4, Overdue 2 and a total of 6.
            DashboardWidgetData<int>[] data = assets.Where(n => n.CurrentStatus == AssetStatusType.Active)
                .GroupBy(n => n.NextDueStatus == null || n.NextDueStatus == DueStatus.Due ? DueStatus.Current : n.NextDueStatus)
                .Select(n => new DashboardWidgetData<int>
                {
                    Series = n.Key.ToString().Replace("Current", "Compliant"),
                    Value = n.Count(),
                    SerieColor = GetDueStatusColor(n.Key)
                })
                .ToArray();

            return new DashboardWidgetResult<int>
            {
                DashboardWidgetData = data,
                TotalCount = assets.Where(n => n.CurrentStatus == AssetStatusType.Active).Count()
            };
        }

        /// <summary>
        /// Reads the stored result only. An empty result is returned when the dashboard or widget
        /// has no stored data.
        /// </summary>
        public async Task<DashboardWidgetResult<int>> Generate(string tenantId, string dashboardId, string widgetId)
        {
            // Nothing is computed here, so the result is only as fresh as the stored one.
            IDashboardResult dashboardResult = await _dashboardResultDomainService.GetByDashboardId(tenantId, dashboardId);
            if (dashboardResult != null)
            {
                var data = dashboardResult.WidgetsResult.FirstOrDefault(n => n.WidgetId == widgetId);
                if (data != null)
                {
                    // The stored data is turned back into text and parsed as JSON, so its shape
                    // must match DashboardWidgetResult of int.
                    return JsonConvert.DeserializeObject<DashboardWidgetResult<int>>(data.Data.ToString());
                }
            }
            return new DashboardWidgetResult<int>();
        }

        private string GetDueStatusColor(DueStatus? key)
        {
            // Any key not listed, including null, gets the green colour.
            switch (key)
            {
                case DueStatus.Due:
                    return "#c79121"; // amber
                case DueStatus.Overdue:
                    return "#a90329"; // red
                default: // DueStatus.Current
                    return "#739e73"; // green
            }
        }
    }
}
