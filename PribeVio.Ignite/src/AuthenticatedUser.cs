/*
 * Holds a user id and that user's permissions, created only through CreateNew; the internal
 * setters still let code in the same assembly change them, and the permissions array is stored as
 * passed.
 */
namespace PribeVio.Ignite
{
    public class AuthenticatedUser
    {
        #region Constructors

        private AuthenticatedUser() { }

        #endregion

        #region Properties

        public string[] Permissions { get; internal set; }

        #endregion

        #region Properties

        public string UserId { get; internal set; }

        #endregion

        public static AuthenticatedUser CreateNew(string userId, string[] permissions) =>
            new AuthenticatedUser { Permissions = permissions, UserId = userId };
    }
}
