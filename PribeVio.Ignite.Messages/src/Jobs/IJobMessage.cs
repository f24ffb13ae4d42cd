using PribeVio.Ignite.Jobs;

namespace PribeVio.Ignite.Messages.Jobs
{
  /// <summary>
  /// A message carrying the fields of a job.
  /// </summary>
  public interface IJobMessage : IMessage, IJob
  {
  }
}
