using System;
using PribeVio.TESSALink.ViewModels.Locations.LocationDetails;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Locations
{
    /// <summary>
    /// Classic location details: a new location or the one opened from the list, with its name,
    /// parent location and notes.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationDetailView : ContentPage
    {
        public LocationDetailView()
        {
            InitializeComponent();

            Appearing += LocationDetailView_Appearing;
        }

        private void LocationDetailView_Appearing(object sender, EventArgs e)
        {
            ((LocationDetailViewModel)BindingContext).Load();
        }
    }
}
