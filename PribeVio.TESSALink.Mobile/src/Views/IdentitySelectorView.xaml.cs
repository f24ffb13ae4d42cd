/*
 * Page for choosing an identity, with the injected view model as its binding context.
 */
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class IdentitySelectorView : ExtendedContentPage
    {
        public IdentitySelectorView(IdentitySelectorViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
