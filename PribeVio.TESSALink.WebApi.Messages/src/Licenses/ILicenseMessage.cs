using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    /// <summary>
    /// Fields of the license message, shared by its input and output forms.
    /// </summary>
    public interface ILicenseMessage : IMessage
    {
    }
}
