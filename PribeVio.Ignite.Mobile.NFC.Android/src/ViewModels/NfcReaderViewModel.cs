/*
 * Supplies the reader popup's bindable title, cancel text and image. All three are copied from the
 * registered options at construction, and each setter goes through the base SetProperty.
 */
using PribeVio.Ignite.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.NFC.Android.ViewModels
{
    public class NfcReaderViewModel : ViewModel, INfcReaderViewModel
    {
        private string _cancelButtonText;

        private ImageSource _imageSource;

        private string _titleText;

        public NfcReaderViewModel(NfcReaderOptions options, ICurrentUser currentUser): base(currentUser)
        {
            // Null, empty or whitespace texts fall back to "Cancel" and "Ready to Scan".
            CancelButtonText = string.IsNullOrWhiteSpace(options.CancelButtonText) ? "Cancel" : options.CancelButtonText;
            // The image path is converted by Xamarin.Forms' implicit string-to-ImageSource
            // conversion, and no fallback is applied.
            ImageSource = options.ImageSource;
            TitleText = string.IsNullOrWhiteSpace(options.TitleText) ? "Ready to Scan" : options.TitleText;
        }

        public string CancelButtonText
        {
            get => _cancelButtonText;
            set => SetProperty(ref _cancelButtonText, value);
        }

        public ImageSource ImageSource
        {
            get => _imageSource;
            set => SetProperty(ref _imageSource, value);
        }

        public string TitleText
        {
            get => _titleText;
            set => SetProperty(ref _titleText, value);
        }
    }
}
