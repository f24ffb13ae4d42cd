/*
 * Dashboard as sent to clients, adding an id plus column and row totals. The int totals are sent
 * as 0 when never set.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Dashboards;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Dashboards
{
    public class DashboardOutputMessage : DashboardMessage<DashboardOutputMessage>, IDashboardOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("totalColumns")]
        public int TotalColumns { get; set; }
        [JsonProperty("totalRows")]
        public int TotalRows { get; set; }
    }
}
