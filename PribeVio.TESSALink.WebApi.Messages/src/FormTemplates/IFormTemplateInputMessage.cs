using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    /// <summary>
    /// Request body of the form template.
    /// </summary>
    public interface IFormTemplateInputMessage : IFormTemplateMessage, IInputMessage
    {
    }
}
