/*
 * Provides vendor participation rows for a dashboard. The synchronous Generate computes them from
 * the assets and forms it is given, grouped by creator name, for the current UTC month. The async
 * Generate computes nothing itself. It reads the stored result of the dashboard, deserializes the
 * JSON data saved for the widget, and returns an empty array when no result or widget entry
 * exists.
 */
namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.DashboardWidgets;
    using PribeVio.TESSALink.Model.Dashboards;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Model.Tenants;
    using Newtonsoft.Json;

    /// <summary>Defines the <see cref="VendorParticipationDomainService" />.</summary>
    public class VendorParticipationDomainService : DomainService, IVendorParticipationDomainService
    {
        /// <summary>Defines the _dashboardResultDomainService.</summary>
        private readonly IDashboardResultDomainService _dashboardResultDomainService;

        /// <summary>Initializes a new instance of the <see cref="VendorParticipationDomainService" /> class.</summary>
        /// <param name="applicationContext">The applicationContext<see cref="IApplicationContext" />.</param>
        /// <param name="dashboardResultDomainService">The dashboardResultDomainService<see cref="IDashboardResultDomainService" />.</param>
        public VendorParticipationDomainService(IApplicationContext applicationContext, IDashboardResultDomainService dashboardResultDomainService)
            : base(applicationContext)
        {
            _dashboardResultDomainService = dashboardResultDomainService ?? throw new TESSALinkException($"dashboardResultDomainService");
        }

        /// <summary>The Generate.</summary>
        /// <param name="tenantId">The tenantId<see cref="string" />.</param>
        /// <param name="assets">The assets<see cref="IAsset[]" />.</param>
        /// <param name="forms">The forms<see cref="IForm[]" />.</param>
        /// <returns>The <see cref="VendorParticipation[]" />.</returns>
        public VendorParticipation[] Generate(string tenantId, IAsset[] assets, IForm[] forms)
        {
            // Only assets owned by tenantId form groups, and each group key is the creator name;
            // rows are sorted by that name.
            return assets.Where(n => n.OwnerId == tenantId)
                         .GroupBy(n => n.Creator.Name)
                         .Select(n => new VendorParticipation()
                         {
                             AssetCount = assets.Where(x => x.OwnerId == tenantId && x.Creator.Name == n.Key && x.CreationDate != null && x.CreationDate.Value.Year == DateTime.UtcNow.Year && x.CreationDate.Value.Month == DateTime.UtcNow.Month).Count(),
                             Owner = n.Key,
                             FormCount = forms.Where(x => x.Asset.Owner.Id == tenantId && ((DomainEntity)x).TenantName == n.Key && x.CompletedDate != null && x.CompletedDate.Value.Year == DateTime.UtcNow.Year && x.CompletedDate.Value.Month == DateTime.UtcNow.Month).Count(),
                             ComplianceEfficience = assets.Where(x => x.CurrentStatus == AssetStatusType.Active && x.Creator.Name == n.Key).Count() == 0 ? 0 : (decimal)assets.Where(x => x.CurrentStatus == AssetStatusType.Active && x.Creator.Name == n.Key && x.NextDueStatus != DueStatus.Current).Count() / assets.Where(x => x.CurrentStatus == AssetStatusType.Active && x.Creator.Name == n.Key).Count(),
                         }).OrderBy(n => n.Owner).ToArray();
        }

        /// <summary>The Generate.</summary>
        /// <param name="tenantId">The tenantId<see cref="string" />.</param>
        /// <param name="dashboardId">The dashboardId<see cref="string" />.</param>
        /// <param name="widgetId">The widgetId<see cref="string" />.</param>
        /// <returns>The <see cref="Task{VendorParticipation[]}" />.</returns>
        public async Task<VendorParticipation[]> Generate(string tenantId, string dashboardId, string widgetId)
        {
            // The widget data is precomputed and stored with the dashboard result rather than
            // computed on request.
            var dashboardResult = await _dashboardResultDomainService.GetByDashboardId(tenantId, dashboardId);

            if (dashboardResult != null)
            {
                var widget = dashboardResult.WidgetsResult.FirstOrDefault(n => n.WidgetId == widgetId);

                if (widget != null)
                {
                    // The stored Data is turned back into JSON text with ToString and then
                    // deserialized into the rows.
                    return JsonConvert.DeserializeObject<VendorParticipation[]>(widget.Data.ToString());
                }
            }

            // An empty array rather than null is returned when no stored data is found.
            return new VendorParticipation[] { };
        }
    }
}
