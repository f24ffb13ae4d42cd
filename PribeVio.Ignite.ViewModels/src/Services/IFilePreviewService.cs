using System;
using System.Threading.Tasks;

namespace PribeVio.Ignite.ViewModels.Services
{
    /// <summary>
    /// Opens a local file in the platform's viewer; false when the file does not exist.
    /// </summary>
    public interface IFilePreviewService
    {
        Task<bool> Preview(Uri uri);
    }
}
