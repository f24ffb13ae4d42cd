using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AttachmentLabels
{
    /// <summary>
    /// Fields of the attachment label message, shared by its input and output forms.
    /// </summary>
    public interface IAttachmentLabelMessage : IMessage
    {
    }
}
