using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Custom.WelvoLix
{
    /// <summary>
    /// Request body of the well trace reading.
    /// </summary>
    public interface IWellTraceInputMessage : IMessage, IInputMessage
    {
    }
}
