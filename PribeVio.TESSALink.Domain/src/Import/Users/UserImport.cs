/*
 * User type used for user imports, with nothing added to User.
 */
using PribeVio.TESSALink.Model.Users;
namespace PribeVio.TESSALink.Domain.Import.Users
{
    public class UserImport : User
    {
        public UserImport()
        {

        }
    }
}
