/*
 * Shows a loading page bound to an ILoadingViewModel and starts its DoWork once the page has
 * appeared, attaching the Appeared handler differently per platform and detaching it on
 * Disappearing.
 */
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class LoadingView : ExtendedContentPage
    {
        public LoadingView(ILoadingViewModel loadingViewModel)
        {
            InitializeComponent();
            BindingContext = loadingViewModel;

            // On Android the handler is attached only here, and Appearing never re-adds it there,
            // so once Disappearing removes it later appearances start no work.
            if (Device.RuntimePlatform == "Android")
            {
                this.Appeared += LoadingView_Appeared;
            }
            this.Appearing += LoadingView_Appearing;
            this.Disappearing += LoadingView_Disappearing;
        }

        private void LoadingView_Appearing(object sender, EventArgs e)
        {
            // On iOS each appearance attaches the handler and each disappearance detaches it,
            // keeping one subscription per visit.
            if (Device.RuntimePlatform == "iOS")
            {
                this.Appeared += LoadingView_Appeared;
            }
        }

        private void LoadingView_Appeared(object sender, EventArgs e)
        {
            if (this.ViewModel == null) return;
            // DoWork runs on the thread pool; the handler returns without awaiting it.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await this.ViewModel.DoWork();
            });
        }

        private void LoadingView_Disappearing(object sender, EventArgs e)
        {
            this.Appeared -= LoadingView_Appeared;
        }

        /// <summary>
        /// Null when BindingContext is not an ILoadingViewModel, so the Appeared handler then
        /// starts no work.
        /// </summary>
        public ILoadingViewModel ViewModel => BindingContext as ILoadingViewModel;

        private void InitializeComponent()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LoadingView));
        }
    }
}
