/*
 * Holds the bytes and name of a file chosen through the file picker; its properties can only be
 * set within this assembly.
 */
namespace PribeVio.TESSALink.ViewModels.Services
{
    public class FilePickerResult
    {
        public FilePickerResult(byte[] fileBytes, string fileName)
        {
            FileBytes = fileBytes;
            FileName = fileName;
        }

        public byte[] FileBytes { get; internal set; }
        public string FileName { get; internal set; }
    }
}
