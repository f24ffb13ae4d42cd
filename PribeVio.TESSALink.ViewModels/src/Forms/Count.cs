/*
 * Holds a completed and total count for one section identifier.
 */
namespace PribeVio.TESSALink.ViewModels.Forms
{
    public class Count
    {
        public int Completed { get; set; }
        public string SectionId { get; set; }
        public int Total { get; set; }
    }
}
