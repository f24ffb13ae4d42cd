/*
 * Implements the PDF service contract with a merge that does nothing and always returns an empty
 * string.
 */
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class DummyPdfService : IPdfService
    {
        public string MergePDF(string folderName, params string[] fileArray)
        { return string.Empty; }
    }
}
