/*
 * Builds the Shell flyout footer view and binds it to a MenuViewModel taken from the application's
 * service provider.
 */
using PribeVio.TESSALink.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class ShellFlyoutFooterTemplate : ContentView
    {
        public ShellFlyoutFooterTemplate()
        {
            InitializeComponent();
            // GetRequiredService throws if MenuViewModel is not registered, so registration must
            // happen before this footer is created.
            BindingContext = Bootstrap.Mobile.ApplicationInitializer.ServiceProvider
                .GetRequiredService<MenuViewModel>();
        }
    }
}
