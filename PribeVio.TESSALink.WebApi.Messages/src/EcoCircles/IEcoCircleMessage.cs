using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.EcoCircles
{
    /// <summary>
    /// Fields of the eco circle message, shared by its input and output forms.
    /// </summary>
    public interface IEcoCircleMessage : IMessage
    {
    }
}
