/*
 * Binds the attachment filter page to its view model, and going back runs Cancel, which leaves the
 * list's filter untouched.
 */
namespace PribeVio.TESSALink.Mobile.Components
{
    public partial class AttachmentSearch : ExtendedContentPage
    {
        public AttachmentSearch(AttachmentSearchViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.CancelCommand;
        }
    }
}
