using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Classic modal listing the attachments of one entity (IAttachmentPopupViewModel.Data):
    /// add, download or delete them, then close.
    /// </summary>
    public partial class AttachmentPopup : ContentPage
    {
        public AttachmentPopup()
        {
            InitializeComponent();
        }
    }
}
