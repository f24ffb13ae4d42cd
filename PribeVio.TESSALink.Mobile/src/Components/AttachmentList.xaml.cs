/*
 * Page listing the attachments of its view model; the Shell back button runs that view model's
 * GoBackCommand.
 */
namespace PribeVio.TESSALink.Mobile.Components
{
    public partial class AttachmentList : ExtendedContentPage
    {
        public AttachmentList(AttachmentListViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.GoBackCommand;
        }
    }
}
