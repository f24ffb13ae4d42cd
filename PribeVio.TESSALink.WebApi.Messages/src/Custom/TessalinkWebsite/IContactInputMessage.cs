using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Custom.TessalinkWebsite
{
    /// <summary>
    /// Request body of the website contact form.
    /// </summary>
    public interface IContactInputMessage : IMessage, IInputMessage
    {
    }
}
