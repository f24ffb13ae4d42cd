/*
 * Shows one attachment's details bound to its view model, with the page's back action running the
 * view model's CancelCommand.
 */
namespace PribeVio.TESSALink.Mobile.Components
{
    public partial class AttachmentDetails : ExtendedContentPage
    {
        public AttachmentDetails(AttachmentDetailsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.CancelCommand;
        }
    }
}
