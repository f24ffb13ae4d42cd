namespace PribeVio.TESSALink.Mobile.Services
{
    using PribeVio.TESSALink.Mobile.Components;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.Mobile.Views;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// Routes navigation to whichever root is current: a FlyoutPage's detail stack, a Shell, or the
    /// main page's own stack.
    /// </summary>
    public class BackgroundProcessingService : IBackgroundProcessingService
    {
        private readonly IServiceProvider _serviceProvider;

        public BackgroundProcessingService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Go back to previous view.
        /// </summary>
        public async Task GoBack()
        {
            // In a FlyoutPage only the detail stack is popped, without animation; only the last
            // branch animates.
            if (Application.Current.MainPage is FlyoutPage flyoutPage)
            {
                await flyoutPage.Detail.Navigation.PopAsync(false);
            }
            else if (Application.Current.MainPage is Shell shell)
            {
                App.ApplicationManager.HideKeyboard();
                await shell.Navigation.PopAsync(false);
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Go back to a specific page.
        /// </summary>
        public async Task GoBack<TPage>()
        {
            // Shell, and the navigation page that is the main page before login, are handled;
            // with any other main page this call does nothing.
            var mainPage = Application.Current.MainPage;
            if (mainPage is Shell || mainPage is NavigationPage)
            {
                INavigation navigation = mainPage.Navigation;
                App.ApplicationManager.HideKeyboard();
                // Matches the exact type only, so a subclass of TPage is not found. If no such
                // page is on the stack, nothing is popped.
                if (navigation.NavigationStack.ToList().FindIndex(n => n != null && n.GetType().Equals(typeof(TPage))) >= 0)
                {
                    // Pops one page at a time until TPage is on top, but never pops the last
                    // remaining page. For a stack of Home, A, B, C with TPage = A, this pops C and
                    // then B.
                    while (navigation.NavigationStack[navigation.NavigationStack.Count - 1].GetType() != typeof(TPage))
                    {
                        await GoBack();
                        if (navigation.NavigationStack.Count == 1) { break; }
                    }
                }
            }
        }

        /// <summary>
        /// Mark view to be refreshed.
        /// </summary>
        public void MarkViewToBeRefreshedOnAppear<TPage>()
        {
            if (Application.Current.MainPage is Shell shell)
            {
                // HomeView is flagged through the static App.RefreshHomeView rather than through a
                // page instance.
                if (typeof(HomeView).Equals(typeof(TPage)))
                {
                    App.RefreshHomeView = true;
                }
                else
                {
                    // Only the first page of exactly type TPage is flagged, and only if it derives
                    // from ExtendedContentPage.
                    var page = shell.Navigation.NavigationStack.FirstOrDefault(n => n != null && n.GetType().Equals(typeof(TPage)));
                    if (page != null && page is ExtendedContentPage view)
                    {
                        view.RefreshOnAppearing = true;
                    }
                }
            }
        }

        /// <summary>
        ///  Navigates to a page.
        /// </summary>
        public async Task Navigate<TPage>(params object[] values) where TPage : Page
        {
            App.ApplicationManager.HideKeyboard();

            var page = (TPage)_serviceProvider.GetService(typeof(TPage));
            // If the page has no BindingContext, or it is not an IViewModel, nothing is pushed and
            // the call returns quietly.
            if (page.BindingContext != null)
            {
                IViewModel viewModel = page.BindingContext as IViewModel;
                if (viewModel != null)
                {
                    await Run(page, () => viewModel.Load(values));
                }
            }
        }

        /// <summary>
        /// Loads a view in a modal window. Displays a loading view until the necessary work in completed.
        /// </summary>
        public async Task Run(Func<Task> work, bool goBackWhenWorkIsDone = false, bool useLoadingView = true)
        {
            App.ApplicationManager.HideKeyboard();

            if (!useLoadingView)
            {
                // The work runs in place: no loading view is pushed, so there is nothing to go
                // back from; a failure is shown as the loading view would show it.
                try
                {
                    await work();
                }
                catch (Exception ex)
                {
                    await App.AlertService.ShowError(ex.Message);
                }

                return;
            }

            var loadingPage = _serviceProvider.GetRequiredService<LoadingView>();
            // The work and follow-up settings are set before the loading view is pushed.
            loadingPage.ViewModel.Work = work;
            loadingPage.ViewModel.GoBackWhenWorkIsDone = goBackWhenWorkIsDone;
            // The push is queued on the main thread and not awaited, so the returned Task
            // completes before the loading view is shown and before the work runs.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Application.Current.MainPage is FlyoutPage flyoutPage)
                {
                    await flyoutPage.Detail.Navigation.PushAsync(loadingPage, false);
                }
                else if (Application.Current.MainPage is Shell shell)
                {
                    await shell.Navigation.PushAsync(loadingPage, false);
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(loadingPage, false);
                }
            });
        }

        /// <summary>
        /// Loads a view in a modal window. Displays a loading view until the necessary work in completed.
        /// </summary>
        public async Task Run(Func<Task> work, Func<Task> doAfterWork)
        {
            App.ApplicationManager.HideKeyboard();

            var loadingPage = _serviceProvider.GetRequiredService<LoadingView>();
            loadingPage.ViewModel.Work = work;
            // This overload sets DoAfterWork instead of GoBackWhenWorkIsDone.
            loadingPage.ViewModel.DoAfterWork = doAfterWork;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Application.Current.MainPage is FlyoutPage flyoutPage)
                {
                    await flyoutPage.Detail.Navigation.PushAsync(loadingPage, false);
                }
                else if (Application.Current.MainPage is Shell shell)
                {
                    await shell.Navigation.PushAsync(loadingPage, false);
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(loadingPage, false);
                }
            });
        }

        /// <summary>
        /// Loads a view in a FlyoutPage's detail, clears the Navigation Stack, displays a loading view until the necessary work in completed.
        /// </summary>
        public async Task SwitchMainPage<TPage>(params object[] values) where TPage : Page
        {
            var page = (TPage)_serviceProvider.GetService(typeof(TPage));
            if (page.BindingContext != null)
            {
                IViewModel viewModel = page.BindingContext as IViewModel;
                if (viewModel != null)
                {
                    // Passing true asks the loading view to clear the navigation stack when it
                    // shows the target page.
                    await Run(page, () => viewModel.Load(values), true);
                }
            }
        }

        /// <summary>
        /// Loads a view in a FlyoutPage's detail, clears the Navigation Stack, displays a loading view until the necessary work in completed.
        /// </summary>
        private async Task Run<TPage>(TPage page, Func<Task> work, bool clearNavigationStack = false) where TPage : Page
        {
            var loadingPage = _serviceProvider.GetRequiredService<LoadingView>();
            // The settings are set before the push, because the loading view takes over once it is
            // on the stack.
            loadingPage.ViewModel.ClearNavigationStack = clearNavigationStack;
            loadingPage.ViewModel.TargetPage = page;
            loadingPage.ViewModel.Work = work;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Application.Current.MainPage is FlyoutPage flyoutPage)
                {
                    await flyoutPage.Detail.Navigation.PushAsync(loadingPage, false);
                }
                else if (Application.Current.MainPage is Shell shell)
                {
                    await shell.Navigation.PushAsync(loadingPage, false);
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(loadingPage, false);
                }
            });
        }
    }
}
