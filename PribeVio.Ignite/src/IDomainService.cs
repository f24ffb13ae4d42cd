namespace PribeVio.Ignite
{
    /// <summary>
    /// Marks a domain service contract, so that it can be resolved through IDomainServiceProxy.
    /// </summary>
    public interface IDomainService
    {
    }
}
