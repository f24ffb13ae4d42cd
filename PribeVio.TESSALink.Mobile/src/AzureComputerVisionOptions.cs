/*
 * Holds an endpoint and subscription key as settable configuration strings.
 */
namespace PribeVio.TESSALink.Mobile
{
    public class AzureComputerVisionOptions
    {
        public string Endpoint { get; set; }
        public string SubscriptionKey { get; set; }
    }
}
