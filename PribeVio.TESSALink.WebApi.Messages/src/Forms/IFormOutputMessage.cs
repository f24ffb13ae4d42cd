using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Response shape of the form. It reads as IForm, so the domain factory can copy from it.
    /// </summary>
    public interface IFormOutputMessage : IFormMessage, IOutputMessage, IForm
    {
    }
}
