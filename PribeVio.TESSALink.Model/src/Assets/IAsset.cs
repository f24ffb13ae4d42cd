/*
 * Full asset: the projection's fields plus attachments and the status log.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Assets
{
    public interface IAsset : IAggregateRoot, IAssetProjection
    {
        Attachment[] Attachments { get; }
        AssetStatus[] StatusLog { get; }
    }
}
