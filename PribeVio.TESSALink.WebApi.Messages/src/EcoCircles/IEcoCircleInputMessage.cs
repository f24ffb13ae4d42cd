using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.EcoCircles
{
    /// <summary>
    /// Request body of the eco circle.
    /// </summary>
    public interface IEcoCircleInputMessage : IEcoCircleMessage, IInputMessage
    {
    }
}
