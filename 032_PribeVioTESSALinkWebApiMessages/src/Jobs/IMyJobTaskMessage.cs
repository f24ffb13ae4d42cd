using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Jobs;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Fields of the job task message, shared by its input and output forms.
    /// </summary>
    public interface IMyJobTaskMessage : IMessage
    {
        MyJobTaskAsset[] Assets { get; set; }
        IdNameValueObject[] AssignedTo { get; set; }
        string CompletedBy { get; set; }
        DateTime? CompletedOn { get; set; }
        string CustomerPoNumber { get; set; }
        string Description { get; set; }
        MyJobTaskForm[] Forms { get; set; }
        string JobId { get; set; }
        IdNameValueObject Location { get; set; }
        string LocationId { get; set; }
        string OrderNumber { get; set; }
        string StartedBy { get; set; }
        DateTime? StartedOn { get; set; }
        MyJobTaskStatus Status { get; set; }
        MyJobTaskType TaskType { get; set; }
        string Title { get; set; }
    }
}
