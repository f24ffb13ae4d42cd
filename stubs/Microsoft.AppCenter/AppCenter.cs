// Stands in for Microsoft.AppCenter.AppCenter of the Microsoft.AppCenter package.
namespace Microsoft.AppCenter
{
    /// <summary>
    /// The App Center SDK's state. The app never starts the SDK (there is no AppCenter.Start call
    /// and no app secret), so it stays unconfigured and its services send nothing.
    /// </summary>
    public static class AppCenter
    {
        public static bool Configured { get; internal set; }
    }
}
