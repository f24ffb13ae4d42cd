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
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AssetDetailView : BasePage
	{
		public AssetDetailView()
		{
		}

		public AssetDetailView(long? assetID)
		{
			InitializeComponent();
		}

		public AssetDetailView(long assetID, string barcode)
		{
			InitializeComponent();
		}

		private DataTemplate CreateAddScheduleTemplate()
		{
			// The factory runs per realized row, so each row gets its own button and layout.
			return new DataTemplate(() =>
			{
				var addScheduleButton = new EnhancedButton
				{
					Text = (string)((IMarkupExtension)new TranslationConverter { Text = "AddSchedule" }).ProvideValue(null),
					Style = (Style)FindStaticResource("DefaultButton"),
					DisabledStyle = (Style)FindStaticResource("DisabledButton")
				};
				addScheduleButton.SetValue(Button.ImageProperty, (FileImageSource)"plus_32.png");
				addScheduleButton.SetBinding(Button.CommandProperty, "AddScheduleCommand");
				// Binds against the page rather than the row's own context, so visibility follows
				// the page view model's CanUpdateAsset even though the command binds to the row's
				// context.
				addScheduleButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanUpdateAsset", source: this));

				var layout = new StackLayout();
				layout.Children.Add(addScheduleButton);
				return layout;
			});
		}

		private object FindStaticResource(string key)
		{
			// Page resources are checked before application resources, so a page-level style with
			// the same key wins; null comes back when neither defines the key.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
