/*
 * Returns the given stream unchanged, so on Android images keep their orientation.
 */
using PribeVio.TESSALink.ViewModels.Services;
using System.IO;

namespace PribeVio.TESSALink.Mobile.Droid.Services
{
    public class ImageEditorService : IImageEditorService
    {
        public Stream ChangeOrientation(Stream stream)
        {
            return stream;
        }
    }
}
