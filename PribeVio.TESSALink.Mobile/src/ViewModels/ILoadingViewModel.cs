using Xamarin.Forms;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile.ViewModels
{
    /// <summary>
    /// Declaration for required members of any view model responsible for running background work while a loading page is displayed
    /// </summary>
    public interface ILoadingViewModel
    {
        /// <summary>
        /// Gets or sets the values to pass to the target page when work is complete.
        /// </summary>
        object[] ViewModelParams { get; set; }

        /// <summary>
        /// Gets or sets the work to be performed in the background.
        /// </summary>
        Func<Task> Work { get; set; }

        /// <summary>
        /// Gets or sets DoAfterWork to execute when when Work is complete.
        /// </summary>
        Func<Task> DoAfterWork { get; set; }

        /// <summary>
        /// Gets or sets the page to navigate to when work is complete.
        /// </summary>
        Page TargetPage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether GoBack should be called when work is complete.
        /// </summary>
        bool GoBackWhenWorkIsDone { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the navigation stack should be cleared when navigating to next page.
        /// </summary>
        bool ClearNavigationStack { get; set; }

        /// <summary>
        /// Runs Work, then DoAfterWork, TargetPage navigation or GoBack according to the settings
        /// above.
        /// </summary>
        Task DoWork();
    }
}
