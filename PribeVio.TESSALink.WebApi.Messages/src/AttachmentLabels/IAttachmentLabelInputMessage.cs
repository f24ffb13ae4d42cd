using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AttachmentLabels
{
    /// <summary>
    /// Request body of the attachment label.
    /// </summary>
    public interface IAttachmentLabelInputMessage : IAttachmentLabelMessage, IInputMessage
    {
    }
}
