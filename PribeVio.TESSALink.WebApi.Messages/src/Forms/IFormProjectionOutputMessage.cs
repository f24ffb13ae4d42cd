using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Response shape of the form projection. It reads as IFormProjection, so the domain factory
    /// can copy from it.
    /// </summary>
    public interface IFormProjectionOutputMessage : IFormProjectionMessage, IOutputMessage, IFormProjection
    {
    }
}
