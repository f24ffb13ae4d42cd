using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Fields of the custom report message, shared by its input and output forms.
    /// </summary>
    public interface ICustomReportMessage : IMessage
    {
    }
}
