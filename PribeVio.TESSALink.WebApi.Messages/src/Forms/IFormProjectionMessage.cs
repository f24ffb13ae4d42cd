using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Fields of the form projection message, shared by its input and output forms.
    /// </summary>
    public interface IFormProjectionMessage : IMessage
    {
    }
}
