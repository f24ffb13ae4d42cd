using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CustomStatuses;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    /// <summary>
    /// Response shape of the custom status. It reads as ICustomStatus, so the domain factory can
    /// copy from it.
    /// </summary>
    public interface ICustomStatusOutputMessage : ICustomStatusMessage, IOutputMessage, ICustomStatus
    {
    }
}
