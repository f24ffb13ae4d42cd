/*
 * Shows and hides a loading state by setting IsBusy on the page the user is currently looking at.
 * Both public methods find that page through GetPage at the moment they run. If navigation changes
 * between a show and a hide, the hide may clear a different page than the one the show set.
 */
using PribeVio.TESSALink.Mobile.Forms;
using PribeVio.TESSALink.ViewModels.Services;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class LoadingService : ILoadingService
    {
        public async Task ShowLoadingPopup(string message = null)
        {
            Page popupParent = GetPage();
            if (popupParent != null)
            {
                popupParent.IsBusy = true;
            }
        }

        /// <summary>
        /// Walks from the main page to the visible one: the Detail of a master-detail page,
        /// otherwise the main page or the top of its modal stack. Inside a navigation page it
        /// unwraps one nested navigation page, checks the top modal, then takes CurrentPage.
        /// Example: a NavigationPage main page with a modal NavigationPage on top showing an edit
        /// page resolves to that edit page.
        /// </summary>
        private Page GetPage()
        {
            Page popupParent = null;

            if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
                popupParent = masterDetailPage.Detail;
            else
            {
                popupParent = Application.Current.MainPage;
                if (popupParent.Navigation.ModalStack.Count > 0)
                    popupParent = popupParent.Navigation.ModalStack[popupParent.Navigation.ModalStack.Count - 1];
            }

            if (popupParent is NavigationPage navigationPopupParent)
            {
                if (navigationPopupParent.CurrentPage is NavigationPage)
                    navigationPopupParent = (NavigationPage)navigationPopupParent.CurrentPage;

                if (navigationPopupParent.Navigation.ModalStack != null && navigationPopupParent.Navigation.ModalStack.Count > 0)
                {
                    // A top modal that is not itself a NavigationPage is returned as it is.
                    Page topModal = navigationPopupParent.Navigation.ModalStack[navigationPopupParent.Navigation.ModalStack.Count - 1];
                    if (!(topModal is NavigationPage))
                        return topModal;
                    navigationPopupParent = (NavigationPage)topModal;
                }

                return navigationPopupParent.CurrentPage;
            }

            return popupParent;
        }

        public async Task HideLoadingPopup()
        {
            Page popupParent = GetPage();
            if (popupParent != null)
            {
                popupParent.IsBusy = false;
            }
        }
    }
}
