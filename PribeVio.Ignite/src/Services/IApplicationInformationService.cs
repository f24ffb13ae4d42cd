/*
 * Exposes the running application's version, build number and operating system as strings.
 */
namespace PribeVio.Ignite.Services
{
    public interface IApplicationInformationService
    {
        string ApplicationBuildNumber { get; }

        string ApplicationVersion { get; }

        string OperatingSystem { get; }
    }
}
