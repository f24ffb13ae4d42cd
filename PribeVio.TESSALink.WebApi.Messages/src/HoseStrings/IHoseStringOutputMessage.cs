using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.HoseStrings;

namespace PribeVio.TESSALink.WebApi.Messages.HoseStrings
{
    /// <summary>
    /// Response shape of the hose string. It reads as IHoseString, so the domain factory can copy
    /// from it.
    /// </summary>
    public interface IHoseStringOutputMessage : IHoseStringMessage, IOutputMessage, IHoseString
    {
    }
}
