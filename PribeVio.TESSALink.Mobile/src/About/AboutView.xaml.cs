/*
 * Code-behind for the About page: once the XAML has loaded, it puts the environment name from
 * App.MobileAppOptions into the environment label.
 */
using PribeVio.TESSALink.Mobile.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppConfig = Xamarin.Essentials.AppInfo;

namespace PribeVio.TESSALink.Mobile.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : RootContentPage
    {
        public AboutView()
        {
            InitializeComponent();
            environmentLabel.Text = App.MobileAppOptions.Environment;
        }
    }
}
