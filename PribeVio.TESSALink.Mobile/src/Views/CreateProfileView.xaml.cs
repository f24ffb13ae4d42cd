/*
 * Code-behind for a profile-creation page that builds the page from its XAML and binds it to the
 * given LoginOptionsViewModel, which supplies its data and commands.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using PribeVio.TESSALink.Mobile.Components;
using Syncfusion.Licensing;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class CreateProfileView : ContentPage
    {
        public CreateProfileView(LoginOptionsViewModel viewModel)
        {   
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
