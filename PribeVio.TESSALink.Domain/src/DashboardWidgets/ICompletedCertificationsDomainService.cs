using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    /// <summary>
    /// The completed certifications dashboard widget.
    /// </summary>
    public interface ICompletedCertificationsDomainService : IDomainService
    {
        /// <summary>
        /// Generates the specified forms.
        /// </summary>
        /// <param name="forms">The forms.</param>
        /// <returns></returns>
        DashboardWidgetResult<int> Generate(IForm[] forms);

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
