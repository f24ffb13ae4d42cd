using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Measurements;
using PribeVio.TESSALink.Mobile.Controls;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    /// <summary>
    /// The view dedicated to viewing and updating details of an asset.
    /// </summary>
    public partial class AssetDetailView : BasePage
    {
    }
}
