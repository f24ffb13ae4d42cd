using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.FormTypes
{
    /// <summary>
    /// Request body of the form type.
    /// </summary>
    public interface IFormTypeInputMessage : IFormTypeMessage, IInputMessage
    {
    }
}
