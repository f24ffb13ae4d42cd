using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Categories;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Response shape of the category. It reads as ICategory, so the domain factory can copy from
    /// it.
    /// </summary>
    public interface ICategoryOutputMessage : ICategoryMessage, IOutputMessage, ICategory
    {
    }
}
