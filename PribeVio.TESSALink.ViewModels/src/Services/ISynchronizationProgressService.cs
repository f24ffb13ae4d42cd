/*
 * Declares showing and hiding a synchronization popup, which, unlike ILoadingService, takes no
 * message.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ISynchronizationProgressService
    {
        Task ShowLoadingPopup();
        Task HideLoadingPopup();
    }
}
