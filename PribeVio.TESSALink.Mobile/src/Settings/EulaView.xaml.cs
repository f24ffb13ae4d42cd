/*
 * Shows the EULA PDF, read from an embedded resource in the App assembly, in a PDF viewer with its
 * toolbar hidden.
 */
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Settings
{
    public partial class EulaView : ContentPage
    {
        public EulaView()
        {
            InitializeComponent();

            var stream = typeof(App).Assembly.GetManifestResourceStream("PribeVio.TESSALink.Mobile.EULA.pdf");
            pdfViewerControl.IsToolbarVisible = false;
            pdfViewerControl.InputFileStream = stream;
        }
    }
}
