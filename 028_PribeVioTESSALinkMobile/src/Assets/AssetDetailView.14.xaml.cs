using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Mobile.Controls.DataForms;
using PribeVio.Ignite.ViewModels.Application;
using PribeVio.TESSALink.Domain.Logistics.Products;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.Logistics.Products;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    /// <summary>
    /// The view dedicated to viewing and updating details of an asset.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetDetailView : BasePage
    {
    }
}
