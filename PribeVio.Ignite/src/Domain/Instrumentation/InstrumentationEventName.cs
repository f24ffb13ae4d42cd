/*
 * Holds the display name of the synchronization instrumentation event.
 */
namespace PribeVio.Ignite.Domain.Instrumentation
{
    public static class InstrumentationEventName
    {
        public static string Synchronization = "Synchronization";
    }
}
