/*
 * Declares asynchronous signature capture that returns bytes, given a file name, the current user
 * and existing signature bytes.
 */
using PribeVio.Ignite;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ISignatureCaptureService
    {
        Task<byte[]> Capture(string fileName, ICurrentUser currentUser, byte[] userSignature);
    }
}
