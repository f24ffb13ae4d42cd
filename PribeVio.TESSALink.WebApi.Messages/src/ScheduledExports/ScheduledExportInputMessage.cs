using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.ScheduledExports;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Represents an input message used for creating and updating scheduled export.
    /// </summary>
    public class ScheduledExportInputMessage : ScheduledExportMessage<ScheduledExportInputMessage>, IScheduledExportInputMessage
    {
    }
}
