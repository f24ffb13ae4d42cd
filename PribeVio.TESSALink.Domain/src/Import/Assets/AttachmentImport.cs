/*
 * Subclasses Attachment without adding members, giving imported attachments their own type.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Import.Assets
{
    public class AttachmentImport : Attachment
    {
        public AttachmentImport()
        {
        }
    }
}
