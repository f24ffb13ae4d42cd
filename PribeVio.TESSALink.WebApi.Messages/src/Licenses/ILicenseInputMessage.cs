using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    /// <summary>
    /// Request body of the license.
    /// </summary>
    public interface ILicenseInputMessage : ILicenseMessage, IInputMessage
    {
    }
}
