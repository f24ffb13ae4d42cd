using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Request body of the form.
    /// </summary>
    public interface IFormInputMessage : IFormMessage, IInputMessage
    {
    }
}
