/*
 * Fills reference data into full assets in place. Attachment labels and attribute definitions are
 * each loaded in one batch call and copied onto the matching attachments and attributes. An IAsset
 * overload reuses the projection-based ResolveDependencies. The two resolvers return the same
 * array they were given, so callers see the changes on the objects they passed in.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.AttachmentLabels;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        #region Private Methods

        private async Task<IAsset[]> ResolveAttachmentsDependencies(string tenantId, params IAsset[] assets)
        {
            // Null or empty input is returned as it is, without any lookup.
            if (assets == null || !assets.Any())
                return assets;

            var attachmentLabelids = assets.Where(x => x.Attachments != null && x.Attachments.Any()).SelectMany(n => n.Attachments).Where(n => !string.IsNullOrEmpty(n.AttachmentLabelId)).Select(n => n.AttachmentLabelId).Distinct().ToArray();

            if (attachmentLabelids != null && attachmentLabelids.Any())
            {
                var labels = await _attachmentLabelDomainService.GetByIds(tenantId, attachmentLabelids);

                foreach (var item in assets.Where(x => x.Attachments != null && x.Attachments.Any()))
                {
                    foreach (var attachment in item.Attachments)
                    {
                        var label = labels.FirstOrDefault(n => ((AttachmentLabel)n).Id == attachment.AttachmentLabelId);

                        // Attachments whose label id is empty or not found keep their current
                        // AttachmentLabel value.
                        if (label != null)
                            attachment.AttachmentLabel = IdNameValueObject.CreateNew(((AttachmentLabel)label).Id, label.Name);
                    }
                }
            }

            return assets;
        }

        private async Task<IAsset[]> ResolveAttributesDependencies(params IAsset[] assets)
        {
            var attributeIds = new List<string>();

            // Ids are not deduplicated here, and the lookup runs even when no asset has
            // attributes.
            foreach (var item in assets.Where(x => x.Attributes != null && x.Attributes.Length > 0).Select(n => n.Attributes))
                attributeIds.AddRange(item.Select(n => n.Id));

            var attributes = await _attributeDomainService.GetByIds(attributeIds.ToArray());

            foreach (var item in assets.Where(x => x.Attributes != null && x.Attributes.Length > 0))
            {
                foreach (var itemAt in item.Attributes)
                {
                    var at = attributes.FirstOrDefault(n => ((PribeVio.TESSALink.Model.Attributes.Attribute)n).Id == itemAt.Id);

                    // An attribute with no match keeps its existing Attribute value.
                    if (at != null)
                        itemAt.Attribute = at;
                }
            }

            return assets;
        }

        private async Task<IAsset[]> ResolveDependencies(bool resolveChildAssets = true, params IAsset[] assets)
        {
            // Enumerable.Cast throws InvalidCastException if an element does not implement
            // IAssetProjection, or if a returned projection does not implement IAsset.
            return (await this.ResolveDependencies(resolveChildAssets, assets.Cast<IAssetProjection>().ToArray())).Cast<IAsset>().ToArray();
        }

        #endregion
    }
}
