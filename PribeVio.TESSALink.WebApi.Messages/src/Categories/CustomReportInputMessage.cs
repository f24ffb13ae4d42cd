/*
 * Custom report input with no members of its own; all fields come from CustomReportMessage.
 */
namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    public class CustomReportInputMessage : CustomReportMessage<CustomReportInputMessage>, ICustomReportInputMessage
    {
    }
}
