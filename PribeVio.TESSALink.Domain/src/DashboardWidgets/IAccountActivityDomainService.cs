using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    /// <summary>
    /// The account activity dashboard widget domain service.
    /// </summary>
    public interface IAccountActivityDomainService : IDomainService
    {
        /// <summary>
        /// Generates the specified asstes.
        /// </summary>
        /// <param name="asstes">The asstes.</param>
        /// <param name="forms">The forms.</param>
        /// <returns></returns>
        AccountActivity[] Generate(IAsset[] asstes, IForm[] forms);

        /// <summary>
        /// Generates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboardId">The dashboard identifier.</param>
        /// <param name="widgetId">The widget identifier.</param>
        /// <returns></returns>
        Task<AccountActivity[]> Generate(string tenantId, string dashboardId, string widgetId);
    }
}
