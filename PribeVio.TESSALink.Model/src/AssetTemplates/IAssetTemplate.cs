/*
 * Full asset template: the projection's fields plus attachments, attributes and schedules, which
 * the projection alone does not expose.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.AssetTemplates
{
    public interface IAssetTemplate : IAggregateRoot, IAssetTemplateProjection
    {
        Attachment[] Attachments { get; }
        AssetTemplateAttribute[] Attributes { get; }
        AssetTemplateSchedule[] Schedules { get; }
    }
}
