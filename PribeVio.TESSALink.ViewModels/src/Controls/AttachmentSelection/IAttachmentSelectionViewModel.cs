/*
 * A settable label collection of IdNameValueObject, the selected Attachment array and a tenant id
 * string make up this contract.
 */
using System.Collections.ObjectModel;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.ViewModels.Controls.AttachmentSelection
{
    public interface IAttachmentSelectionViewModel
    {
        ObservableCollection<IdNameValueObject> AttachmentLabels { get; set; }
        Attachment[] SelectedAttachments { get; set; }
        string TenantId { get; set; }
    }
}
