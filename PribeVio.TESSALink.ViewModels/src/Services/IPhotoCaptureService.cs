/*
 * Declares photo capture, picking and annotation, each returning the photo asynchronously as a
 * byte array. The collaborating services are passed on each call. Both capture methods take the
 * image editor and the session service. PickPhotoAndAnnotate takes the editor with a file name and
 * user, while PickPhoto takes only the editor. PhotoAnnotate works on existing photo bytes for a
 * tenant id.
 */
using PribeVio.Ignite;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IPhotoCaptureService
    {
        Task<byte[]> Capture(string fileName, ICurrentUser currentUser, IImageEditorService imageEditorService, ICurrentSessionService currentSessionService);
        Task<byte[]> CaptureAndAnnotate(string fileName, ICurrentUser currentUser, IImageEditorService imageEditorService, ICurrentSessionService currentSessionService);
        Task<byte[]> PickPhotoAndAnnotate(string fileName, ICurrentUser currentUser, IImageEditorService imageEditorService);
        Task<byte[]> PickPhoto(IImageEditorService imageEditorService);
        Task<byte[]> PhotoAnnotate(string tenantId, string fileName, byte[] photo);
    }
}
