using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ScheduledReports;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Represents an input message used for creating and updating scheduled report.
    /// </summary>
    public class ScheduledReportInputMessage : ScheduledReportMessage<ScheduledReportInputMessage>, IScheduledReportInputMessage
    {
    }
}
