/*
 * Lists attachment sources, and under default numbering Camera is 0 and None is 3.
 */
namespace PribeVio.TESSALink.ViewModels.Shared
{
    public enum AttachmentType
    {
        Camera,
        Image,
        FileSystem,
        None
    }
}
