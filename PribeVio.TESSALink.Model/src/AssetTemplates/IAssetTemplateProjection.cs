/*
 * Read-only fields of an asset template without its attachment, attribute and schedule arrays;
 * IAssetTemplate extends this interface to add those three arrays.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.Model.AssetTemplates
{
    public interface IAssetTemplateProjection : IAggregateRoot
    {
        string Description { get; }
        Attachment Diagram { get; }
        Attachment Image { get; }
        bool IsMasterTemplate { get; }
        IdNameValueObject Manufacturer { get; }
        string ManufacturerId { get; }
        string ModelNumber { get; }
        string PartNumber { get; }

        /// <summary>
        /// Despite the name, this holds TagAssociation items rather than id strings.
        /// </summary>
        TagAssociation[] TagIds { get; }

        string TagNames { get; }

        IdNameValueObject[] Tags { get; }
    }
}
