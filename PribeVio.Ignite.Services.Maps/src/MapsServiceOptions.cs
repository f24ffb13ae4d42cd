/*
 * Settings bound from configuration that MapService uses to build every request URL.
 */
namespace PribeVio.Ignite.Services.Maps
{
    public class MapsServiceOptions
    {
        public string BaseUrl { get; set; }

        public string SubscriptionKey { get; set; }
    }
}
