using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CustomStatuses;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    /// <summary>
    /// Response shape of the custom status.
    /// </summary>
    public interface ICustomStatusOutputMessage : ICustomStatus, IOutputMessage
    {
        CustomStatus ToCustomStatus();
    }
}
