/*
 * Untyped object Data and a tenant id string, both settable.
 */
namespace PribeVio.TESSALink.ViewModels.Controls.AttachmentPopup
{
    public interface IAttachmentPopupViewModel
    {
        object Data { get; set; }
        string TenantId { get; set; }
    }
}
