/*
 * Any comes first and so is the default; ImageOnly is the other value.
 */
namespace PribeVio.TESSALink.ViewModels.Services
{
    public enum FilePickerType
    {
        Any,
        ImageOnly
    }
}
