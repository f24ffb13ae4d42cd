/*
 * Declares one synchronous operation that takes a stream and returns a stream with its orientation
 * changed.
 */
using System.IO;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IImageEditorService
    {
        Stream ChangeOrientation(Stream stream);
    }
}
