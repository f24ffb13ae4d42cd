using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Dashboards
{
    /// <summary>
    /// Fields of the dashboard message, shared by its input and output forms.
    /// </summary>
    public interface IDashboardMessage : IMessage
    {
    }
}
