using PribeVio.TESSALink.Mobile.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Services
{
    /// <summary>
    /// Declares the method that concrete backgroud processing services should implement.
    /// </summary>
    public interface IBackgroundProcessingService
    {
        /// <summary>
        /// Navigates to the view associated with the specified view model and load the view passing the supplied values to the view.
        /// </summary>
        /// <typeparam name="TPage">The target view type.</typeparam>
        /// <param name="values">Parameters to pass to the target view</param>
        Task Navigate<TPage>(params object[] values) where TPage : Page;

        /// <summary>
        /// Replaces the main page with the specified view passing the supplied values to the view.
        /// </summary>
        /// <typeparam name="TPage">The target view type.</typeparam>
        /// <param name="values">Parameters to pass to the target view</param>
        Task SwitchMainPage<TPage>(params object[] values) where TPage : Page;

        /// <summary>
        /// Runs a task in the background.
        /// </summary>
        /// <param name="work">The task to run in the background</param>
        /// <param name="goBackWhenWorkIsDone">Whether to go back when the task finishes.</param>
        /// <param name="useLoadingView">False runs the task in place, without the loading view (an error is still shown).</param>
        Task Run(Func<Task> work, bool goBackWhenWorkIsDone = false, bool useLoadingView = true);

        /// <summary>
        /// Runs work in the background, then runs doAfterWork in place of a fixed go-back step.
        /// </summary>
        Task Run(Func<Task> work, Func<Task> doAfterWork);

        /// <summary>
        /// Goes back, with the page type as a type parameter.
        /// </summary>
        Task GoBack<TPage>();

        Task GoBack();

        /// <summary>
        /// Marks views of TPage to be refreshed when they next appear, for use when background work
        /// has made the data they show out of date.
        /// </summary>
        void MarkViewToBeRefreshedOnAppear<TPage>();
    }
}
