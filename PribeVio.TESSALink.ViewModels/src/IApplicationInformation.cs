/*
 * Read-only strings. AboutViewModel shows Version and Build as "Version (Build)" and shows
 * OperatingSystemVersion as is.
 */
namespace PribeVio.TESSALink.ViewModels
{
    public interface IApplicationInformation
    {
        public string OperatingSystemVersion { get; }

        public string Version { get; }
        
        public string Build { get; } 
    }
}
