using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AttachmentLabels;

namespace PribeVio.TESSALink.WebApi.Messages.AttachmentLabels
{
    /// <summary>
    /// Request body of the attachment label.
    /// </summary>
    public interface IAttachmentLabelInputMessage : IAttachmentLabelMessage, IInputMessage
    {
    }
}
