using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Classic modal where the attachments of a new form or mass action are gathered
    /// (IAttachmentSelectionViewModel.SelectedAttachments): add, download or remove them, then Done.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentSelectionView : ContentPage
    {
        public AttachmentSelectionView()
        {
            InitializeComponent();
        }
    }
}
