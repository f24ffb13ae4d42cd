/*
 * Pairs a file's raw bytes with its name in one object.
 */
namespace PribeVio.TESSALink.ViewModels.Shared
{
    public class TempAttachment
    {        
        public byte[] FileArray { get; set; }
        public string FileName { get; set; }
    }
}
