/*
 * GetFileContent asynchronously returns a file's bytes for a given path.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
	public interface IPlatformService
    {
        Task<byte[]> GetFileContent(string filePath);
    }
}
