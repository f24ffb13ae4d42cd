// Stands in for Rg.Plugins.Popup.Services.PopupNavigation of the Rg.Plugins.Popup package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The one popup stack of the app. Popups are shown above whatever page the application
    /// shows; the last pushed popup is on top and receives input. A popup is told when it appears
    /// and disappears; the platform shows the stack. It must be set up first with
    /// <see cref="Popup.Init"/>.
    /// </summary>
    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> _instance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => _instance.Value;
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly object _lock = new object();
        private readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_lock)
                {
                    return _popupStack.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            Popup.EnsureInitialized();

            lock (_lock)
            {
                if (_popupStack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _popupStack.Add(page);
            }

            // The popup belongs to the application like any page it shows, so application
            // resources, styles and the dispatcher reach it.
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;

            // The platform tells the popup it appeared once it shows it (its fields are then there
            // to take the focus), as it does for any page it shows.
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_lock)
            {
                page = _popupStack.LastOrDefault();
            }

            if (page == null)
                throw new IndexOutOfRangeException("No Page in PopupStack");

            return RemovePageAsync(page, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> pages;
            lock (_lock)
            {
                pages = _popupStack.ToList();
            }

            if (pages.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");

            // Top first, as the user would close them.
            for (var i = pages.Count - 1; i >= 0; i--)
            {
                await RemovePageAsync(pages[i], animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            lock (_lock)
            {
                if (!_popupStack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }

            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
