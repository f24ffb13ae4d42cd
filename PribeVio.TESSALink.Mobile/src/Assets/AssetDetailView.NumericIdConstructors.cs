/*
 * Builds the asset detail page from an optional numeric asset ID, or from an ID and a barcode, and
 * always calls InitializeComponent to create the XAML-declared layout.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Identity;
using PribeVio.Ignite.Mobile;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Converters;
using PribeVio.TESSALink.Mobile.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
	public partial class AssetDetailView : BasePage
	{

		public AssetDetailView(long? assetID)
		{
			InitializeComponent();
		}

		public AssetDetailView(long assetID, string barcode)
		{
			InitializeComponent();
		}

	}
}
