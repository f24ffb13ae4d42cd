/*
 * Code-behind for the settings page. It reloads its ISettingsViewModel each time the page appears
 * and switches the app to the Shell layout when the preview switch is turned on. It also toggles
 * the start-date picker and selects or clears every node of the owner and location tree. The
 * button handlers set each root node, and ToggleNodeSelection sets all of that root's descendants.
 */
using PribeVio.TESSALink.ViewModels.Settings;
using SettingsViewModel = PribeVio.TESSALink.ViewModels.Settings.SettingsViewModel;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using PribeVio.TESSALink.Mobile.Views;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.TESSALink.Mobile.Settings
{
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();

            Appearing += SettingsView_Appearing;
        }

        /// <summary>
        /// Only switching on does anything: the "uiPreview" preference is stored and the views are
        /// re-registered. Switching off stores nothing and leaves the current main page in place.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value)
            {
                Preferences.Set("uiPreview", e.Value);

                App.RegisterViews(true);

                // The ShellView is resolved only after RegisterViews(true) has run, then styled
                // and installed as MainPage on the UI thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    var shellView = App.ServiceProvider.GetRequiredService<ShellView>();

                    Shell.SetForegroundColor(shellView, Xamarin.Forms.Color.FromHex("#0C61A1"));
                    Shell.SetTitleColor(shellView, Xamarin.Forms.Color.FromHex("#0C61A1"));
                    Shell.SetBackgroundColor(shellView, Xamarin.Forms.Color.White);

                    Xamarin.Forms.Application.Current.MainPage = shellView;
                });
            }
        }

        private void LookupStartDate_Clicked(object sender, EventArgs e)
        {
            datePicker.IsOpen = !datePicker.IsOpen;
        }

        private void SelectAll_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is SettingsViewModel viewModel)
            {
                // Check all nodes recursively
                foreach (var node in viewModel.Nodes)
                {
                    node.IsSelected = true;
                    ToggleNodeSelection(node, isSelected: true);
                }
            }
        }

        /// <summary>
        /// BindingContext must implement ISettingsViewModel; otherwise the as cast yields null and
        /// the Load call throws.
        /// </summary>
        private void SettingsView_Appearing(object sender, EventArgs e)
        {
            (BindingContext as ISettingsViewModel).Load();
        }


        /// <summary>
        /// Sets IsSelected on every descendant of node, but not on node itself. It returns at once
        /// for a null node or a null or empty Children list, which ends the recursion at leaves.
        /// Example: for root A with child B and grandchild C, the caller sets A, this call sets B,
        /// and the recursion sets C.
        /// </summary>
        private void ToggleNodeSelection(OwnerAndLocationNode node, bool isSelected)
        {
            if (node == null || node.Children == null || !node.Children.Any())
            {
                return;
            }

            foreach (var child in node.Children)
            {
                child.IsSelected = isSelected;
                ToggleNodeSelection(child, isSelected);
            }
        }

        private void UnselectAll_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is SettingsViewModel viewModel)
            {
                // Uncheck all nodes recursively
                foreach (var node in viewModel.Nodes)
                {
                    node.IsSelected = false;
                    ToggleNodeSelection(node, isSelected: false);
                }
            }
        }
    }
}
