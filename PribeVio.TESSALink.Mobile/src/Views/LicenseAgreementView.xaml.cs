/*
 * Shows the license agreement by binding the view model and loading a PDF embedded in the app
 * assembly into the PDF viewer, with its toolbar hidden.
 */
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class LicenseAgreementView : ExtendedContentPage
	{		
		public LicenseAgreementView (LicenseAgreementViewModel licenseAgreementViewModel)
		{
			InitializeComponent ();

            BindingContext = licenseAgreementViewModel;

            var resourceName = "PribeVio.TESSALink.Mobile.TESSALink_EULA_210303.pdf";
            // The resource is looked up by its manifest name in the assembly that contains App.
            var stream = typeof(App).Assembly.GetManifestResourceStream(resourceName);

            pdfViewerControl.IsToolbarVisible = false;
            pdfViewerControl.InputFileStream = stream;
        }
    }
}
