namespace PribeVio.TESSALink.Domain.Import.Customers
{
    /// <summary>
    /// Contract of the customer import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface ICustomerImportDomainService : IImportDomainService<TenantImport>
    {
    }
}
