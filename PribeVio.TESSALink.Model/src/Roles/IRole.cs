using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Roles
{
    /// <summary>
    /// A named set of permissions of a tenant.
    /// </summary>
    public interface IRole : IAggregateRoot
    {
        string Description { get; }
        string Name { get; }
        string[] Permissions { get; }
    }
}
