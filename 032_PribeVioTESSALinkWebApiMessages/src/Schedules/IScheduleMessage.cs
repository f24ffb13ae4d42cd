using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.WebApi.Messages.Schedules
{
    /// <summary>
    /// Fields of the schedule message, shared by its input and output forms.
    /// </summary>
    public interface IScheduleMessage : IMessage
    {
        string AssetId { get; set; }
        AssetSchedule AssetSchedule { get; set; }
        string Description { get; set; }
        string FormName { get; }
        IdNameValueObject FormType { get; set; }
        string Frequency { get; set; }
        IdNameValueObject Location { get; set; }
        string ModelNumber { get; set; }
        string Number { get; set; }
        IdNameValueObject Owner { get; set; }
        string PartNumber { get; set; }
        string SerialNumber { get; set; }
        string TagNames { get; set; }
        IdNameValueObject[] Tags { get; set; }
    }
}
