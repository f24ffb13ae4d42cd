using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.FormTypes
{
    /// <summary>
    /// Fields of the form type message, shared by its input and output forms.
    /// </summary>
    public interface IFormTypeMessage : IMessage
    {
    }
}
