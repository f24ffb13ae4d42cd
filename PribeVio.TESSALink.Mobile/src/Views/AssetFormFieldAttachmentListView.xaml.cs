/*
 * Page code-behind that builds its XAML layout, then binds it to the attachment-list view model
 * the caller passes in.
 */
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetFormFieldAttachmentListView : ContentPage
    {
        public AssetFormFieldAttachmentListView(AssetFormFieldAttachmentListViewModel assetFormFieldAttachmentListViewModel)
        {
            InitializeComponent();
            // Child elements built by InitializeComponent inherit this context for their bindings.
            BindingContext = assetFormFieldAttachmentListViewModel;
        }
    }
}
