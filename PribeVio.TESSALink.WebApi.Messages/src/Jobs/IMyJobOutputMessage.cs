using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Jobs;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Response shape of the job. It reads as IMyJob, so the domain factory can copy from it.
    /// </summary>
    public interface IMyJobOutputMessage : IMyJobMessage, IOutputMessage, IMyJob
    {
    }
}
