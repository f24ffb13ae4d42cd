using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Request body of the custom report.
    /// </summary>
    public interface ICustomReportInputMessage : ICustomReportMessage, IInputMessage
    {
    }
}
