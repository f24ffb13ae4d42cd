namespace PribeVio.Ignite.Messages.Jobs
{
  /// <summary>
  /// A job message returned by the Web API, identified by its Id.
  /// </summary>
  public interface IJobOutputMessage : IJobMessage, IOutputMessage
  {
  }
}
