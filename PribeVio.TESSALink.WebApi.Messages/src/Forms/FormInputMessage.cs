/*
 * Concrete input type for forms; it adds no members to the base.
 */
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public class FormInputMessage : FormMessage<FormInputMessage>, IFormInputMessage
    {
    }   
}
