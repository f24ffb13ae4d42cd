// Stands in for Microsoft.AppCenter.Crashes.Crashes of the Microsoft.AppCenter.Crashes package.
using System;
using System.Diagnostics;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Error reporting. As in the SDK, an error tracked while App Center is not configured is not
    /// sent anywhere: the SDK only logs that it was dropped.
    /// </summary>
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            if (exception == null)
                return;

            if (!AppCenter.Configured)
            {
                Trace.TraceError("AppCenter Crashes: App Center hasn't been configured. You need to call AppCenter.Start with appSecret or AppCenter.Configure first. Dropped error: {0}: {1}",
                    exception.GetType().FullName, exception.Message);
            }
        }
    }
}
