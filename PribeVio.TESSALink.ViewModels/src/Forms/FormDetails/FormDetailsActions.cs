/*
 * Five-value enum; None comes first, so it is the default value.
 */
namespace PribeVio.TESSALink.ViewModels.Forms.FormDetails
{
    public enum FormDetailsActions
    {
        None,
        ViewExisting,
        TakingPicture,
        Signing,
        ViewingReport
    }
}
