using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    /// <summary>
    /// The failed assets by asset template and location dashboard widget domain service.
    /// </summary>
    public interface IFailedAssetsByAssetTemplateAndLocationDomainService : IDomainService
    {
        /// <summary>
        /// Generates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboardId">The dashboard identifier.</param>
        /// <param name="widgetId">The widget identifier.</param>
        /// <param name="dashboardInputParameters">The dashboard input parameters.</param>
        /// <returns></returns>
        Task<DashboardWidgetResult<int>> Generate(string tenantId, string dashboardId, string widgetId, DashboardInputParameters dashboardInputParameters);
    }
}
