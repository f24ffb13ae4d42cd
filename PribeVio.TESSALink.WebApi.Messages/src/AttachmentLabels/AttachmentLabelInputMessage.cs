/*
 * Declares no members of its own: every field and validation rule comes from
 * AttachmentLabelMessage, closed over this type.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AttachmentLabels;

namespace PribeVio.TESSALink.WebApi.Messages.AttachmentLabels
{
    public class AttachmentLabelInputMessage : AttachmentLabelMessage<AttachmentLabelInputMessage>, IAttachmentLabelInputMessage
    {
    }
}
