using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Licenses;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    /// <summary>
    /// Response shape of the license. It reads as ILicense, so the domain factory can copy from it.
    /// </summary>
    public interface ILicenseOutputMessage : ILicenseMessage, IOutputMessage, ILicense
    {
    }
}
