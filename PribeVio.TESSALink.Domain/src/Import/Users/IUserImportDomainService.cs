namespace PribeVio.TESSALink.Domain.Import.Users
{
    /// <summary>
    /// Contract of the user import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface IUserImportDomainService : IImportDomainService<UserImport>
    {
    }
}
