/*
 * Custom report as sent to clients: the shared report fields plus its id.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CustomReports;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    public class CustomReportOutputMessage : CustomReportMessage<CustomReportOutputMessage>, ICustomReportOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
