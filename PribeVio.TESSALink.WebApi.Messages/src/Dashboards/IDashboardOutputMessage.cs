using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Dashboards
{
    /// <summary>
    /// Response shape of the dashboard.
    /// </summary>
    public interface IDashboardOutputMessage : IDashboardMessage, IOutputMessage
    {
    }
}
