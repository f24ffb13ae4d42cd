/*
 * Declares asynchronous sharing of either a text string or a file given by its full name.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ISharingService
    {
        Task ShareText(string text);
        Task ShareFile(string fileFullName);
    }
}
