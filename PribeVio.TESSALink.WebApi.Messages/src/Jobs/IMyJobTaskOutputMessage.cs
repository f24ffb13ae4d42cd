using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Jobs;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Response shape of the job task. It reads as IMyJobTask, so the domain factory can copy from
    /// it.
    /// </summary>
    public interface IMyJobTaskOutputMessage : IMyJobTaskMessage, IOutputMessage, IMyJobTask
    {
    }
}
