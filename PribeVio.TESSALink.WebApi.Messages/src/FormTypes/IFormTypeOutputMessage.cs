using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTypes;

namespace PribeVio.TESSALink.WebApi.Messages.FormTypes
{
    /// <summary>
    /// Response shape of the form type. It reads as IFormType, so the domain factory can copy from
    /// it.
    /// </summary>
    public interface IFormTypeOutputMessage : IFormTypeMessage, IOutputMessage, IFormType
    {
    }
}
