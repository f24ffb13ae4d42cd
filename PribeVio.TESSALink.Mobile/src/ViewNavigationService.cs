using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.MainContents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile
{
    /// <summary>
    /// ViewNavigationService implements View Navigation service.
    /// </summary>
    public class ViewNavigationService : INavigationService
    {
        /// <summary>
        /// ChangedViewModel event is part of the INavigationService interface; GoBack raises it with the
        /// view model of the modal page it closed.
        /// </summary>
        public event Action<ViewModel> ChangedViewModel;

        /// <summary>
        /// Configure is used to configure the INavigationService instance by assigning {key,Type} for each view.
        /// </summary>
        public void Configure(string pageKey, Type pageType)
        {
            // Configuring a key twice replaces the earlier type, so the last registration for a
            // key wins.
            if (_pagesByKey.ContainsKey(pageKey))
            {
                _pagesByKey[pageKey] = pageType;
            }
            else
            {
                _pagesByKey.Add(pageKey, pageType);
            }
        }

        /// <summary>
        /// GoBack is a navigation method responsible for navigating to previous page.
        /// </summary>
        public async Task GoBack()
        {
            // Every failure while popping is swallowed, so a broken stack or a throwing dirty
            // check leaves the page where it is.
            try
            {
                Page mainPage = Application.Current.MainPage;
                INavigation mainPageNavigation = mainPage.Navigation;

                // With a master-detail root, back navigation works on the Detail's stacks;
                // otherwise on the main page's own stacks.
                if (mainPage is MasterDetailPage masterDetailPage)
                {
                    var detailNavigation = masterDetailPage.Detail.Navigation;
                    // An open modal is always closed first, and it closes without the
                    // unsaved-changes prompt.
                    if (detailNavigation.ModalStack.Count > 0)
                    {
                        var closed = await detailNavigation.PopModalAsync();
                        ChangedViewModel?.Invoke((closed as NavigationPage)?.RootPage.BindingContext as ViewModel);
                    }
                    else if (detailNavigation.NavigationStack.Count > 0 && await CanNavigateAway())
                    {
                        // Before popping, the page that becomes visible (second from top) supplies
                        // CurrentViewModel. With one page on the stack there is nothing beneath,
                        // so CurrentViewModel is left unchanged.
                        if (detailNavigation.NavigationStack.Count() > 1)
                        {
                            // Pushed pages are wrapped in CustomNavigationPage, so the view model
                            // sits on the wrapper's CurrentPage rather than on the wrapper itself.
                            if (detailNavigation.NavigationStack[detailNavigation.NavigationStack.Count() - 2] is CustomNavigationPage navigationPage)
                            {
                                MainContentsViewModel.CurrentViewModel = (ViewModel)navigationPage.CurrentPage.BindingContext;
                            }
                            else
                            {
                                // The cast throws when the BindingContext is not a ViewModel; the
                                // catch then swallows it and the pop is skipped.
                                MainContentsViewModel.CurrentViewModel = (ViewModel)detailNavigation.NavigationStack[detailNavigation.NavigationStack.Count() - 2].BindingContext;
                            }
                        }
                        await detailNavigation.PopAsync();
                    }
                }
                else
                {
                    if (mainPageNavigation.ModalStack.Count > 0)
                    {
                        var closed = await mainPageNavigation.PopModalAsync();
                        ChangedViewModel?.Invoke((closed as NavigationPage)?.RootPage.BindingContext as ViewModel);
                    }
                    else if (mainPageNavigation.NavigationStack.Count > 0 && await CanNavigateAway())
                    {
                        // Same lookup as the master-detail branch, applied to the main page's own
                        // stack.
                        if (mainPageNavigation.NavigationStack.Count() > 1)
                        {
                            if (mainPageNavigation.NavigationStack[mainPageNavigation.NavigationStack.Count() - 2] is CustomNavigationPage navigationPage)
                            {
                                MainContentsViewModel.CurrentViewModel = (ViewModel)navigationPage.CurrentPage.BindingContext;
                            }
                            else
                            {
                                MainContentsViewModel.CurrentViewModel = (ViewModel)mainPageNavigation.NavigationStack[mainPageNavigation.NavigationStack.Count() - 2].BindingContext;
                            }
                        }
                        await mainPageNavigation.PopAsync();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// NavigateAsync is a overloaded method which takes pageKey,viewModel,animated and calls NavigateAsync method by passing these parameters and null as parameter value.
        /// </summary>
        public async Task NavigateAsync(string pageKey, ViewModel viewModel, bool animated = true)
        {
            await NavigateAsync(pageKey, viewModel, null, animated);
        }

        public async Task NavigateAsync(string pageKey, ViewModel viewModel, object parameter, bool animated = true)
        {
            Page page = GetPage(pageKey, viewModel, parameter);
            // The current view model is replaced before the page is shown, and the push runs later
            // on the UI thread, so these values change even when that push never happens.
            MainContentsViewModel.PreviousViewModel = MainContentsViewModel.CurrentViewModel;
            MainContentsViewModel.CurrentViewModel = viewModel;
            await NavigateAsync(page, parameter, animated);
        }

        /// <summary>
        /// NavigateAsync is a method which takes page,parameter,animated and performs navigation to page in UI thread.
        /// <para>
        /// details:- 
        /// <para>
        /// page is wrapped in CustomNavigationPage.
        /// </para>
        /// <para>
        /// if MainPage is a MasterDetailPage and page is a RootContentPage, the CustomNavigationPage is assigned to MainPage.Detail,
        /// otherwise it is pushed onto the Detail navigation without back button and navigation bar.
        /// </para>
        /// <para>
        /// else the CustomNavigationPage is pushed onto the MainPage navigation.
        ///</para>
        ///</para>
        /// </summary>
        public async Task NavigateAsync(Page page, object parameter, bool animated = true)
        {
            try
            {
                Page mainPage = Application.Current.MainPage;
                INavigation mainPageNavigation = mainPage.Navigation;
                // Each page gets its own navigation wrapper. Clearing Parent afterwards detaches
                // the page so the wrapper can host it.
                CustomNavigationPage navigationPage = new CustomNavigationPage(page);
                page.Parent = null;
                // The push is queued on the main thread and not awaited, so this task completes
                // before navigation does. Exceptions inside the lambda are not caught by the
                // surrounding try.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (mainPage is MasterDetailPage masterDetailPage)
                    {
                        // A RootContentPage replaces the whole Detail, which starts a new stack.
                        // Other pages are stacked on the Detail with the wrapper's bar and back
                        // button hidden.
                        if (page is RootContentPage)
                        {
                            masterDetailPage.Detail = navigationPage;
                        }
                        else
                        {
                            NavigationPage.SetHasBackButton(navigationPage, false);
                            NavigationPage.SetHasNavigationBar(navigationPage, false);

                            await masterDetailPage.Detail.Navigation.PushAsync(navigationPage, animated);
                        }
                    }
                    else
                    {
                        await mainPageNavigation.PushAsync(navigationPage, animated);
                    }
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// NavigateModalAsync is a overloaded method which takes pageKey,viewModel,animated and calls NavigateModalAsync method by passing these parameters and null as parameter value.
        /// </summary>
        public async Task NavigateModalAsync(string pageKey, ViewModel viewModel, bool animated = true)
        {
            await NavigateModalAsync(pageKey, viewModel, null, animated);
        }

        /// <summary>
        /// NavigateModalAsync is a overloaded method which creates the page for pageKey and calls NavigateModalAsync method by passing it with these parameters.
        /// </summary>
        public async Task NavigateModalAsync(string pageKey, ViewModel viewModel, object parameter, bool animated = true)
        {
            Page page = GetPage(pageKey, viewModel, parameter);
            await NavigateModalAsync(page, viewModel, parameter, animated);
        }

        /// <summary>
        /// NavigateModalAsync is a method which takes page,viewModel,parameter,animated and performs navigation to page in Modal in UI thread.
        /// </summary>
        public Task NavigateModalAsync(Page page, ViewModel viewModel, object parameter, bool animated = true)
        {
            try
            {
                Page mainPage = Application.Current.MainPage;
                INavigation mainPageNavigation = mainPage.Navigation;
                // The modal always goes on the main page's modal stack, even under a master-detail
                // root, and is pushed with animation whatever animated says. GoBack under
                // master-detail checks only the Detail's modal stack.
                CustomNavigationPage modalNavigationPage = new CustomNavigationPage(page);
                page.Parent = null;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await mainPageNavigation.PushModalAsync(modalNavigationPage);
                });
            }
            catch
            {

            }
            // Completes at once; the modal push is queued and not awaited.
            return Task.FromResult(0);
        }



        /// <summary>
        /// SetRootPage is a method which takes root page key as parameter and returns an instance of rootPage.
        /// </summary>
        public Page SetRootPage(string rootPageKey)
        {
            Page page = GetPage(rootPageKey, null);
            return SetRootPage(page);
        }

        /// <summary>
        /// SetRootPage is a method which takes page as parameter and returns it wrapped in a NavigationPage.
        /// </summary>
        public Page SetRootPage(Page rootPage)
        {
            return new NavigationPage(rootPage);
        }

        /// <summary>
        /// CanNavigateAway checks the IsDirty flag in BindableObject, whether the data is changed from previous view, if yes the message box is displayed to navigate from this view, else the View is Navigated.
        /// </summary>
        private async Task<bool> CanNavigateAway()
        {
            // Prompts only when the current view model is a DetailsViewModel whose Data is a dirty
            // Ignite.BindableObject. In every other case leaving is allowed.
            if (MainContentsViewModel.CurrentViewModel != null)
            {
                var detailsViewModel = MainContentsViewModel.CurrentViewModel as DetailsViewModel;

                if (detailsViewModel != null)
                {
                    // Data is read by reflection; if the type has no public Data property,
                    // GetProperty returns null and this line throws.
                    object model = detailsViewModel.GetType().GetProperty("Data").GetValue(detailsViewModel);

                    if (model != null)
                    {
                        var bindableObject = (model as Ignite.BindableObject);
                        if (bindableObject != null && bindableObject.GetIsDirty())
                        {
                            return await App.AlertService.ShowYesNoQuestion(App.TranslationService.Translate("AreYouSureYouWantToDiscardYourChanges"));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// GetPage method is used to Create page by using the custom model.
        /// </summary>
        private Page GetPage(string pageKey, ViewModel viewModel, object parameter = null)
        {
            // An unknown key throws ArgumentException with the key in a translated message.
            if (!_pagesByKey.ContainsKey(pageKey))
            {
                throw new ArgumentException(string.Format(App.TranslationService.Translate("NoSuchPageDidYouForgetToCallNavigationServiceConfigure"), pageKey));
            }
            var type = _pagesByKey[pageKey];
            ConstructorInfo constructor;
            object[] parameters;

            if (parameter == null)
            {
                // Without a parameter the parameterless constructor is used. With one, the first
                // declared constructor taking exactly one argument is used.
                constructor = type.GetTypeInfo().DeclaredConstructors.FirstOrDefault(c => !c.GetParameters().Any());
                parameters = new object[] { };
            }
            else
            {
                constructor = type.GetTypeInfo().DeclaredConstructors.FirstOrDefault(c => c.GetParameters().Length == 1);
                parameters = new[] { parameter };
            }

            if (constructor == null)
            {
                throw new InvalidOperationException(string.Format(App.TranslationService.Translate("NoSuitableConstructorFoundForPage"), pageKey));
            }
            var page = constructor.Invoke(parameters) as Page;
            // If the constructed object is not a Page, the as-cast yields null and this throws
            // NullReferenceException.
            page.BindingContext = viewModel;
            return page;
        }

        /// <summary>
        /// _pagesByKey is defined as a Dictionary which is used to map and store key,Type values for all views.
        /// </summary>
        private readonly Dictionary<string, Type> _pagesByKey = new Dictionary<string, Type>();
    }
}
