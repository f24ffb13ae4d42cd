using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.WebApi.Messages.Dashboards
{
    /// <summary>
    /// Fields of the dashboard message, shared by its input and output forms.
    /// </summary>
    public interface IDashboardMessage : IMessage
    {
        bool HideFilters { get; set; }
        bool IsCached { get; set; }
        string Name { get; set; }
        string Permission { get; set; }
        string TenantId { get; set; }
        string[] TenantIds { get; set; }
        DashboardWidget[] Widgets { get; set; }
    }
}
