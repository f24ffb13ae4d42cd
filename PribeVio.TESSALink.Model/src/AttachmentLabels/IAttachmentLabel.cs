/*
 * Named attachment label with three independent flags, so one label can apply to assets and forms
 * at once.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.AttachmentLabels
{
    public interface IAttachmentLabel : IAggregateRoot
    {
        bool IsForAsset { get; }
        bool IsForForm { get; }
        bool IsSync { get; }
        string Name { get; }
    }
}
