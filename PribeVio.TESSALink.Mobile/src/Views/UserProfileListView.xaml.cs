/*
 * Page for the stored user profile list; it builds its XAML content and binds to the view model
 * passed in, which holds the list and its commands.
 */
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms.Xaml;
using PribeVio.TESSALink.Mobile.Services;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileListView : ExtendedContentPage
    {
        public UserProfileListView(UserProfileListViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
