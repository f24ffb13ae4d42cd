/*
 * Code-behind for the asset number generation page. It binds the injected view model and uses that
 * view model's GoBackCommand as the page's back action.
 */
using PribeVio.TESSALink.Mobile.Components;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
    public partial class AssetNumberGenerationView : ExtendedContentPage
    {
        public AssetNumberGenerationView(AssetNumberGenerationViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.GoBackCommand;
        }
    }
}
