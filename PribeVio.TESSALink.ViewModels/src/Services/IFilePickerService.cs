/*
 * Declares an asynchronous file picker, and callers that omit the type get FilePickerType.Any.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IFilePickerService
    {
        Task<FilePickerResult> PickFile(FilePickerType filePickerType = FilePickerType.Any);
    }
}
