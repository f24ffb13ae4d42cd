using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
	public partial class AssetCheckInOutView : ExtendedContentPage
	{
		public AssetCheckInOutView(AssetCheckInOutViewModel model)
		{
			InitializeComponent();
			BindingContext = model;
		}

		/// <summary>
		/// Only a Shell main page supports this navigation; any other main page makes the tap do
		/// nothing.
		/// </summary>
		private async void NavigateHome(object sender, System.EventArgs e)
		{
			// Checks if current active page is in fact a Shell base page...
			if (Application.Current.MainPage is Shell shell)
			{
				if (BindingContext is AssetCheckInOutViewModel model)
				{
					// Asks before discarding unsaved changes, then navigates back to the root page...
					if (model.GetIsDirty())
					{
						if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
							await shell.Navigation.PopToRootAsync(false);
					}
					else
					{
						await shell.Navigation.PopToRootAsync(false);
					}
				}
			}
		}

		private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			(BindingContext as AssetCheckInOutViewModel).FilterListValues(e.NewTextValue);
		}

		/// <summary>
		/// Opens the flyout only when the main page is a Shell.
		/// </summary>
		private void ShowMenu(object sender, System.EventArgs e)
		{
			// Checks if current active page is in fact a Shell base page...
			if (Application.Current.MainPage is Shell shell)
			{
				shell.FlyoutIsPresented = true;
			}
		}
	}
}
