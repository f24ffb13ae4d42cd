using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
	public partial class AssetDetailView : Controls.BasePage
	{
	}
}
