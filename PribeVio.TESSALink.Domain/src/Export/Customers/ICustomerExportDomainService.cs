using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.Customers
{
    /// <summary>
    /// Contract of the customer export, resolved by its own interface apart from the other exports that share the generic export interface.
    /// </summary>
    public interface ICustomerExportDomainService : IExportDomainService<IExportInputParameters>
    {
    }
}
