using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AttachmentLabels;

namespace PribeVio.TESSALink.WebApi.Messages.AttachmentLabels
{
    /// <summary>
    /// Response shape of the attachment label. It reads as IAttachmentLabel, so the domain factory
    /// can copy from it.
    /// </summary>
    public interface IAttachmentLabelOutputMessage : IAttachmentLabelMessage, IOutputMessage, IAttachmentLabel
    {
    }
}
