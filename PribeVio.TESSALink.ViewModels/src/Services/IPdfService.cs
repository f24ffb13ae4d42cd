/*
 * Declares a synchronous merge of a folder and any number of files into one PDF, returned as a
 * string.
 */
namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IPdfService
    {
        string MergePDF(string folderName, params string[] fileArray);
    }
}
