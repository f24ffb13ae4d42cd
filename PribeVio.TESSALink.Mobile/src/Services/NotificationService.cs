/*
 * Shows an action sheet on the app's main page and returns the text of the tapped button.
 */
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Services
{
    public partial class NotificationService : INotificationService
    {
        public async Task<string> ShowActionSheet(string title, string cancel, string destruction = null, string[] buttons = null)
        {
            // A null button list becomes an empty array and a null result becomes an empty string,
            // so callers never receive null.
            var actionButtons = buttons ?? new string[0]; ;
            var result = await Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, buttons: actionButtons);
            return result ?? string.Empty;
        }
    }
}
