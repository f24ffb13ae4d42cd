using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTemplates;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    /// <summary>
    /// Response shape of the form template. It reads as IFormTemplate, so the domain factory can
    /// copy from it.
    /// </summary>
    public interface IFormTemplateOutputMessage : IFormTemplateMessage, IOutputMessage, IFormTemplate
    {
        bool IsGlobal { get; set; }
        new string TagNames { get; }
        new string TenantId { get; set; }
        string TenantName { get; set; }
        FormTemplate ToFormTemplate();
    }
}
