using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.DashboardWidgets;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    /// <summary>
    /// The equipment safety compliance dashboard widget domain service.
    /// </summary>
    public interface IEquipmentSafetyComplianceDomainService : IDomainService
    {
        /// <summary>
        /// Generates the specified asstes.
        /// </summary>
        /// <param name="asstes">The asstes.</param>
        /// <returns></returns>
        DashboardWidgetResult<int> Generate(IAsset[] asstes);

        /// <summary>
        /// Generates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboardId">The dashboard identifier.</param>
        /// <param name="widgetId">The widget identifier.</param>
        /// <returns></returns>
        Task<DashboardWidgetResult<int>> Generate(string tenantId, string dashboardId, string widgetId);
    }
}
