/*
 * Concrete input type for form templates; it closes the generic parameter and adds no members.
 */
namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    public class FormTemplateInputMessage : FormTemplateMessage<FormTemplateInputMessage>, IFormTemplateInputMessage
    {
    }    
}
