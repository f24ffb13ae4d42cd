/*
 * Full form: the projection's fields plus attachments, a diagram, sections, and three booleans
 * about attribute fields, pass or fail fields and required fields.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Forms
{
    public interface IForm : IFormProjection, IAggregateRoot
    {
        Attachment[] Attachments { get; }
        Attachment Diagram { get; }
        FormSection[] FormSections { get; }
        bool HasAttributeFields { get; }
        bool IsAllPassFailFieldsPassed { get; }
        bool IsAllRequiredFieldsFilled { get; }
    }
}
