/*
 * Named form type with a description and a recommended action text.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.FormTypes
{
    public interface IFormType : IAggregateRoot
    {
        string Description { get; }
        string Name { get; }
        string RecommendedAction { get; }
    }
}
