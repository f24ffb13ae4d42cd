/*
 * AddAttachment and DeleteAttachment take an Attachment array and return a Task of an Attachment
 * array, while DownloadAttachment returns no data. TenantId is settable.
 */
using System.Threading.Tasks;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IAttachmentService
    {
        string TenantId { get; set; }

        Task<Attachment[]> AddAttachment(Attachment[] attachments);

        Task<Attachment[]> DeleteAttachment(Attachment[] attachments, Attachment attachment);

        Task DownloadAttachment(Attachment attachment);
    }
}
