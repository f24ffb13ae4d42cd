using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    /// <summary>
    /// Fields of the form template message, shared by its input and output forms.
    /// </summary>
    public interface IFormTemplateMessage : IMessage
    {
    }
}
