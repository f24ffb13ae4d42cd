using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// Base page of the Shell layout. GoBackCommand is what the Shell back button runs for the
    /// current page (ShellViewModel.OnGoBack); RefreshOnAppearing is set by
    /// BackgroundProcessingService.MarkViewToBeRefreshedOnAppear and read and cleared by the page
    /// when it appears again.
    /// </summary>
    public class ExtendedContentPage : ContentPage
    {
        public ICommand GoBackCommand { get; set; }

        public bool RefreshOnAppearing { get; set; }
    }
}
