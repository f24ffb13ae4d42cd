using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTemplates;

namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    /// <summary>
    /// Response shape of the form template. It reads as IFormTemplate, so the domain factory can
    /// copy from it.
    /// </summary>
    public interface IFormTemplateOutputMessage : IFormTemplateMessage, IOutputMessage, IFormTemplate
    {
    }
}
