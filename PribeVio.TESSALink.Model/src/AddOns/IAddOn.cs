/*
 * Read-only contract for an add-on aggregate root, exposing its name and permission.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.AddOns
{
    public interface IAddOn : IAggregateRoot
    {
        #region Properties

        string Name { get; }
        string Permission { get; }

        #endregion
    }
}
