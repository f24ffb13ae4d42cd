using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Jobs;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Fields of the job message, shared by its input and output forms.
    /// </summary>
    public interface IMyJobMessage : IMessage
    {
        string Color { get; set; }
        string CompletedBy { get; set; }
        DateTime? CompletedDate { get; set; }
        IdNameValueObject Customer { get; set; }
        string CustomerId { get; set; }
        string Description { get; set; }
        DateTime? DueBy { get; set; }
        string Name { get; set; }
        string Number { get; set; }
        DateTime? StartDate { get; set; }
        MyJobStatus Status { get; set; }
    }
}
