/*
 * Code-behind for a master-detail page that sets up the app's shared NFC reader when the page
 * appears. Each time it appears, it also hooks the view model's navigation-request event so that a
 * request closes the master pane. The native reader is created only once, from NfcReaderService
 * or, if that is unset, from the app's service provider. It then becomes the tag reader and is
 * connected.
 */
using PribeVio.Ignite.Mobile.NFC;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Readers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.MainContents
{
	public partial class MainContentsView : AdjustableMasterDetailPage
	{
		private bool _hasEverNavigatedToHome = false;

		public MainContentsView()
		{
			InitializeComponent();

			this.Appearing += MainContentsView_Appearing;
		}

        public ContentPage MasterPage => this.masterPage;

		public INfcReaderService NfcReaderService { get; set; }

		private void Handle_OnNavigationRequested()
		{
			this.IsPresented = false;
		}

		private async void MainContentsView_Appearing(object sender, System.EventArgs e)
        {
			((TESSALink.ViewModels.MainContents.MainContentsViewModel)this.BindingContext).OnNavigationRequested += Handle_OnNavigationRequested;
			if (App.NativeReader == null)
			{
				if (NfcReaderService == null)
				{
					NfcReaderService = (INfcReaderService)App.ServiceProvider.GetService(typeof(INfcReaderService));
				}
				App.NativeReader = new NativeReader(NfcReaderService, App.NavigationService);
			}

			// Only a null tag reader is replaced, so a reader assigned earlier is kept and not
			// reconnected. A failed connection shows a translated error but leaves App.TagReader
			// set.
			if (App.TagReader == null)
			{
				App.TagReader = App.NativeReader;
				
				if(await App.TagReader.Connect() == false)
				{
					await App.AlertService.ShowError(App.TranslationService.Translate("UnableToConnectToReaderDevice"));
				}
			}
		}
	}
}
