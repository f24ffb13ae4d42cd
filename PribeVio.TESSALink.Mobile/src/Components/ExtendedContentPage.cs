using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// Base page of the Shell layout. GoBackCommand is what the Shell back button runs for the
    /// current page (ShellViewModel.OnGoBack); RefreshOnAppearing is set by
    /// BackgroundProcessingService.MarkViewToBeRefreshedOnAppear and read and cleared by the page
    /// when it appears again. Appeared is raised when the platform renderer reports the page
    /// attached to the window (the "PageLoaded" message it sends with the page as sender).
    /// </summary>
    public class ExtendedContentPage : ContentPage
    {
        public ExtendedContentPage()
        {
            MessagingCenter.Subscribe<ExtendedContentPage>(this, "PageLoaded", page => Appeared?.Invoke(this, EventArgs.Empty), this);
        }

        public event EventHandler Appeared;

        public ICommand GoBackCommand { get; set; }

        public bool RefreshOnAppearing { get; set; }
    }
}
