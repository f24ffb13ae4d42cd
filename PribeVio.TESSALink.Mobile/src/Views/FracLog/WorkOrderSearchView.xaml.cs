using System;
using Xamarin.Forms;
using PribeVio.TESSALink.Mobile.Components;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
	public partial class WorkOrderSearchView : ExtendedContentPage
	{
		#region Constructors

		public WorkOrderSearchView(WorkOrderSearchViewModel viewModel)
		{
			InitializeComponent();

			this.BindingContext = viewModel;

			// Android focuses on every Appeared; iOS subscribes in Appearing instead.
			if (Device.RuntimePlatform == Device.Android)
			{
				this.Appeared += WorkOrderSearchView_Appeared;
			}
			this.Appearing += WorkOrderSearchView_Appearing;
			this.Disappearing += WorkOrderSearchView_Disappearing;
		}

		#endregion

		#region Methods

		private async void NavigateHome(object sender, EventArgs e)
		{
			//HACK:
			//This ensures we don't go all the way back to login if somehow we are in a state stack, each app should have one root page and never allow going back anyways
			if (Application.Current.MainPage is Shell currentShell)
			{
				await currentShell.Navigation.PopToRootAsync(false);
			}
		}

		private void ShowMenu(object sender, EventArgs e)
		{
			var shell = Application.Current.MainPage as Shell;
			if (shell != null)
			{
				shell.FlyoutIsPresented = true;
			}
		}

		private void WorkOrderSearchView_Appeared(object sender, EventArgs e)
		{
			// Focus is dispatched to the main thread after the page appears so the search bar
			// keyboard opens.
			Device.BeginInvokeOnMainThread(() =>
			{
				// HACK:
				// Had to wrap in dispatch in iphone or else would not be set correctly
				this.searchEntry.Focus();
			});
		}

		private void WorkOrderSearchView_Appearing(object sender, EventArgs e)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				// Adds another handler each time the page appears, so focus runs once per
				// subscription made so far.
				this.Appeared += WorkOrderSearchView_Appeared;
			}
		}

		private void WorkOrderSearchView_Disappearing(object sender, EventArgs e)
		{
			// Drops focus so the keyboard does not stay open on the next page.
			this.searchEntry.Unfocus();
		}

		#endregion
	}
}
