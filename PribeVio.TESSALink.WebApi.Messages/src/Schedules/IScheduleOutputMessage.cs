using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Schedules
{
    /// <summary>
    /// Response shape of the schedule.
    /// </summary>
    public interface IScheduleOutputMessage : IScheduleMessage, IOutputMessage
    {
    }
}
