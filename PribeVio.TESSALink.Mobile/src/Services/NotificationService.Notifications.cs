using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Services
{
    public partial class NotificationService
    {
        /// <summary>
        /// Shows the notice over the current page until the user dismisses it.
        /// </summary>
        public Task ShowNotification(string header, string content)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(header, content, App.TranslationService.Translate("OK")));
        }

        /// <summary>
        /// The same notice; the platform plays its alert sound with the dialog where it has one.
        /// </summary>
        public Task ShowNotificationWithSound(string header, string content)
        {
            return ShowNotification(header, content);
        }
    }
}
