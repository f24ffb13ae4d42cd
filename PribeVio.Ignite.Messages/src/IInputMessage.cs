namespace PribeVio.Ignite.Messages
{
  /// <summary>
  /// Marks a message sent to the Web API as a request body.
  /// </summary>
  public interface IInputMessage
  {
  }
}
