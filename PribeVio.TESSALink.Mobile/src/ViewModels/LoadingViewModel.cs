using System;
using System.Threading.Tasks;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Views;

namespace PribeVio.TESSALink.Mobile.ViewModels
{
    /// <summary>
    /// Represents a view model for a loading view.
    /// </summary>
    public class LoadingViewModel : ILoadingViewModel
    {
        #region ClearNavigationStack Property

        /// <summary>
        /// Gets or sets a value indicating whether the navigation stack should be cleared when navigating to the target page.
        /// </summary>
        public bool ClearNavigationStack { get; set; }

        #endregion

        #region DoAfterWork Property

        /// <summary>
        /// Gets or sets a function that performs additional work after the main work of the loading view model is done.
        /// </summary>
        public Func<Task> DoAfterWork { get; set; }

        #endregion

        #region GoBackWhenWorkIsDone Property

        /// <summary>
        /// Gets or sets a value indicating whether 
        /// the navigation should go back when the work is done.
        /// </summary>
        public bool GoBackWhenWorkIsDone { get; set; }

        #endregion 

        #region TargetPage Property

        /// <summary>
        /// Gets or sets the target page to navigate to after the work is done.
        /// </summary>
        public Xamarin.Forms.Page TargetPage { get; set; }

        #endregion

        #region ViewModelParams Property

        /// <summary>
        /// Gets or sets the parameters for the view model.
        /// </summary>
        public object[] ViewModelParams { get; set; }

        #endregion

        #region Work Property

        /// <summary>
        /// Gets or sets the work function.
        /// </summary>
        public Func<Task> Work { get; set; }

        #endregion

        #region DoWork Method

        /// <summary>
        /// Performs the work of the loading view model.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task DoWork()
        {
            // Without a Work function the navigation below still runs, so a loading view can be
            // used purely to navigate.
            if (Work != null)
            {
                try
                {
                    await Work();
                }
                catch (Exception ex)
                {
                    // On failure the error is shown and navigation goes back instead of on, and
                    // the target page is never shown; the alert and the back navigation are
                    // marshalled to the main thread because Work may finish on a background
                    // thread.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.AlertService.ShowError(ex.Message);
                        await App.BackgroundProcessingService.GoBack();
                    });

                    return;
                }
            }

            // All navigation is posted to the main thread, so DoWork returns before the navigation
            // has happened.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // Replacing MainPage discards the whole stack, loading page included, so
                // DoAfterWork and GoBackWhenWorkIsDone are skipped on this path.
                if (ClearNavigationStack && TargetPage != null)
                {
                    if (TargetPage is Xamarin.Forms.NavigationPage)
                    {
                        Xamarin.Forms.Application.Current.MainPage = TargetPage;
                    }
                    else if (TargetPage is Xamarin.Forms.Shell shell)
                    {
                        // A Shell set as MainPage gets the same colours the settings switch
                        // applies, so both ways into the Shell look alike.
                        Xamarin.Forms.Shell.SetForegroundColor(shell, Xamarin.Forms.Color.FromHex("#0C61A1"));
                        Xamarin.Forms.Shell.SetTitleColor(shell, Xamarin.Forms.Color.FromHex("#0C61A1"));
                        Xamarin.Forms.Shell.SetBackgroundColor(shell, Xamarin.Forms.Color.White);

                        Xamarin.Forms.Application.Current.MainPage = TargetPage;
                    }
                    else
                    {
                        // Any other page is wrapped so that it has its own navigation stack.
                        Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(TargetPage);
                    }

                    return;
                }

                if (DoAfterWork != null)
                {
                    await DoAfterWork();
                }

                // The loading page is assumed to be the top of the detail stack; an empty stack
                // would make the index -1 and throw.
                if (Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.FlyoutPage flyoutPage)
                {
                    Xamarin.Forms.Page loadingPage = flyoutPage.Detail.Navigation.NavigationStack[flyoutPage.Detail.Navigation.NavigationStack.Count - 1];

                    if (TargetPage != null)
                    {
                        // Inserting the target below the loading page and then popping shows the
                        // target without an animated push, and without leaving the loading page on
                        // the stack.
                        flyoutPage.Detail.Navigation.InsertPageBefore(TargetPage, loadingPage);
                    }

                    await flyoutPage.Detail.Navigation.PopAsync(false);
                }
                else
                {
                    Xamarin.Forms.Page currentPage = Xamarin.Forms.Application.Current.MainPage;

                    if (currentPage is Xamarin.Forms.Shell shell)
                    {
                        Xamarin.Forms.Page loadingPage = shell.Navigation.NavigationStack[shell.Navigation.NavigationStack.Count - 1];

                        // Only navigates when the top page is the loading view, so a user who has
                        // already navigated away is not moved.
                        if (loadingPage is LoadingView)
                        {
                            if (TargetPage != null)
                            {
                                // The target is pushed before the loading page is removed, so the
                                // stack is never left without the loading page's successor.
                                await shell.Navigation.PushAsync(TargetPage, false);
                            }

                            shell.Navigation.RemovePage(loadingPage);

                            // With both a TargetPage and GoBackWhenWorkIsDone set, the pop removes
                            // the target that was just pushed.
                            if (GoBackWhenWorkIsDone)
                            {
                                await shell.Navigation.PopAsync(false);
                            }
                        }
                    }
                    else
                    {
                        // Same insert-then-pop pattern as the flyout branch, applied to the
                        // MainPage's own stack.
                        Xamarin.Forms.Page loadingPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1];

                        if (TargetPage != null)
                        {
                            Xamarin.Forms.Application.Current.MainPage.Navigation.InsertPageBefore(TargetPage, loadingPage);
                        }

                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync(false);
                    }
                }
            });
        }

        #endregion
    }
}
