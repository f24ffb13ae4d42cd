/*
 * Declares an add-on domain contract with one member, which is synchronous and takes no tenant id.
 */
using PribeVio.TESSALink.Model.AddOns;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain
{
    public interface IAddOnDomainService: IDomainService
    {
        IAddOn[] GetAll();
    }
}
