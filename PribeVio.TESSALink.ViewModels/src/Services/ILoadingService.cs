/*
 * Declares showing and hiding a loading popup, and an omitted message defaults to null.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ILoadingService
    {
        Task ShowLoadingPopup(string message = default);
        Task HideLoadingPopup();
    }
}
