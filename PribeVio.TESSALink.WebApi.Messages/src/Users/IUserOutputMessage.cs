using PribeVio.Ignite;
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Users
{
    /// <summary>
    /// Response shape of a user. It reads as IUser, so the domain factory can copy from it and a
    /// caller may return it as the user itself.
    /// </summary>
    public interface IUserOutputMessage : IOutputMessage, IUser
    {
    }
}
