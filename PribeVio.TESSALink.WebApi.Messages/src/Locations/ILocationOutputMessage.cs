using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.WebApi.Messages.Locations
{
    /// <summary>
    /// Response shape of the location. It reads as ILocation, so the domain factory can copy from
    /// it.
    /// </summary>
    public interface ILocationOutputMessage : ILocationMessage, IOutputMessage, ILocation
    {
    }
}
