/*
 * Concrete input type for form types; it adds no members to the base.
 */
namespace PribeVio.TESSALink.WebApi.Messages.FormTypes
{
    public class FormTypeInputMessage : FormTypeMessage<FormTypeInputMessage>, IFormTypeInputMessage
    {
    }
}
