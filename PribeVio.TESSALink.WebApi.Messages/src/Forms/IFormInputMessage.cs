using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Request body of the form.
    /// </summary>
    public interface IFormInputMessage : IFormMessage, IInputMessage
    {
    }
}
