using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Response shape of the form. It reads as IForm, so the domain factory can copy from it.
    /// </summary>
    public interface IFormOutputMessage : IFormMessage, IOutputMessage, IForm
    {
        new string TenantId { get; set; }
        string TenantName { get; set; }
        Form ToForm();
    }
}
