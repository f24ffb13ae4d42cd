using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.EcoCircles;

namespace PribeVio.TESSALink.WebApi.Messages.EcoCircles
{
    /// <summary>
    /// Response shape of the eco circle. It reads as IEcoCircle, so the domain factory can copy
    /// from it.
    /// </summary>
    public interface IEcoCircleOutputMessage : IEcoCircleMessage, IOutputMessage, IEcoCircle
    {
    }
}
