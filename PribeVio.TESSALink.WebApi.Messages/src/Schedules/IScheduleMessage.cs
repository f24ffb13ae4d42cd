using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Schedules
{
    /// <summary>
    /// Fields of the schedule message, shared by its input and output forms.
    /// </summary>
    public interface IScheduleMessage : IMessage
    {
    }
}
