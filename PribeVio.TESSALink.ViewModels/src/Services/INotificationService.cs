/*
 * Declares asynchronous notifications, with or without sound, and an action sheet.
 */
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface INotificationService
    {
        /// <summary>
        /// The chosen button comes back as a string, and params allows any number of button labels
        /// after cancel and destruction.
        /// </summary>
        Task<string> ShowActionSheet(string title, string cancel, string destruction, params string[] buttons);
        Task ShowNotification(string header, string content);
        Task ShowNotificationWithSound(string header, string content);
    }
}
