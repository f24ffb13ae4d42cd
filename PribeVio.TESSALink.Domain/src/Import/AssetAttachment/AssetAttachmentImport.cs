/*
 * Extends Asset so that each import row carries one attachment, held through SetProperty and left
 * out of JSON serialization by JsonIgnore.
 */
using PribeVio.TESSALink.Domain.Import.Assets;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Import.AssetAttachment
{
    public class AssetAttachmentImport : Asset
    {

        private AttachmentImport _attachment;

        public AssetAttachmentImport()
        {
        }

        [JsonIgnore]
        public AttachmentImport Attachment
        {
            get => _attachment;
            set => SetProperty(ref _attachment, value);
        }
    }
}
