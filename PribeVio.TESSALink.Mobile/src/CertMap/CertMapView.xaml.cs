using System;
using PribeVio.TESSALink.ViewModels.CertMap;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.CertMap
{
    /// <summary>
    /// Classic CertMap: assets, owners or locations found by the search as markers on the map.
    /// The view model asks for the camera to be centred on the markers after each search.
    /// </summary>
    public partial class CertMapView : ContentPage
    {
        private ICertMapViewModel _viewModel;

        public CertMapView()
        {
            InitializeComponent();
            Appearing += CertMapView_Appearing;
            Disappearing += CertMapView_Disappearing;
        }

        private async void CertMapView_Appearing(object sender, EventArgs e)
        {
            if (BindingContext is ICertMapViewModel viewModel)
            {
                _viewModel = viewModel;
                _viewModel.RefreshMapCamera += CenterMap;
                await _viewModel.Load();
            }
        }

        private void CertMapView_Disappearing(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.RefreshMapCamera -= CenterMap;
            }
        }

        private void CenterMap()
        {
            Device.BeginInvokeOnMainThread(() => map.CenterMapCameraOnPins());
        }

        private async void ApplyFilter_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is ICertMapViewModel viewModel)
            {
                await viewModel.ApplyFilter();
            }
        }
    }
}
