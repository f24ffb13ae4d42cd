/*
 * Holds a height and width as doubles, with no units or limits enforced.
 */
namespace PribeVio.TESSALink.ViewModels.Shared
{
    public class WindowSize
    {
        public double Height { get; set; }
        public double Width { get; set; }        
    }
}
