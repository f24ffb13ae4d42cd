using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Response shape of the custom report.
    /// </summary>
    public interface ICustomReportOutputMessage : ICustomReportMessage, IOutputMessage
    {
    }
}
