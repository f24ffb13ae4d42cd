// Stands in for Syncfusion.Licensing.SyncfusionLicenseProvider of the Syncfusion.Licensing package.
namespace Syncfusion.Licensing
{
    /// <summary>
    /// Licence registration of the Syncfusion controls. The stand-in controls have no licensed
    /// edition: registering accepts any string, validates nothing and unlocks nothing.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
