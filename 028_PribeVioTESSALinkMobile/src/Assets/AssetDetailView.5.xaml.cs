using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AssetDetailView : Controls.BasePage
	{
		/// <summary>
		/// Named "root"; tag template bindings reach the page's BindingContext through it.
		/// </summary>
		public AssetDetailView()
		{
			// Must run first; builds the XAML, including the tag chip template.
			InitializeComponent();
		}
	}
}
