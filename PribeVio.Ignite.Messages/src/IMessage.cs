namespace PribeVio.Ignite.Messages
{
  /// <summary>
  /// Marks a message exchanged with the Web API.
  /// </summary>
  public interface IMessage
  {
  }
}
