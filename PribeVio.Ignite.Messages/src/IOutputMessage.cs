/*
 * Output-side message contract: an IMessage carrying a settable string Id.
 */
namespace PribeVio.Ignite.Messages
{
  public interface IOutputMessage : IMessage
  {
    string Id { get; set; }
  }
}
