/*
 * Popup shown while synchronization runs. It starts the SynchronizeViewModel's SynchronizeCommand
 * when it appears and closes all open popups when the view model raises OnReplicationStopped. The
 * stop handler is attached when the popup is bound and when it appears, and removed when it
 * disappears.
 */
using PribeVio.TESSALink.ViewModels.Settings;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Settings
{
    public partial class SynchronizeProgressPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private SynchronizeViewModel ViewModel { get; set; }

        public SynchronizeProgressPopup()
        {
            InitializeComponent();

            Appearing += SynchronizeProgressPopup_Appearing;
            BindingContextChanged += SynchronizeProgressPopup_BindingContextChanged;
            Disappearing += SynchronizeProgressPopup_Disappearing;
        }

        /// <summary>
        /// Caches BindingContext as the view model, so a non-null context of another type throws
        /// InvalidCastException. Removing before adding keeps a single subscription however often
        /// this runs.
        /// </summary>
        private void SynchronizeProgressPopup_BindingContextChanged(object sender, EventArgs e)
        {
            ViewModel = (SynchronizeViewModel)BindingContext;

            if (ViewModel != null)
            {
                ViewModel.OnReplicationStopped -= ViewModel_OnReplicationStopped;
                ViewModel.OnReplicationStopped += ViewModel_OnReplicationStopped;
            }
        }

        private void SynchronizeProgressPopup_Appearing(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnReplicationStopped -= ViewModel_OnReplicationStopped;
                ViewModel.OnReplicationStopped += ViewModel_OnReplicationStopped;

                // Synchronization starts on every appearance, after the stop handler has been
                // attached.
                ViewModel.SynchronizeCommand.Execute(null);
            }
        }

        private void SynchronizeProgressPopup_Disappearing(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnReplicationStopped -= ViewModel_OnReplicationStopped;
            }
        }

        /// <summary>
        /// Popup removal is marshalled to the UI thread. PopAllPopupAsync closes every open popup,
        /// not only this one.
        /// </summary>
        private void ViewModel_OnReplicationStopped()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.Navigation.PopAllPopupAsync();
            });
        }
    }
}
