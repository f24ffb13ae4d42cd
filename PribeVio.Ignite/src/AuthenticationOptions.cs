/*
 * Plain settings holder for the authentication audience and authority values.
 */
namespace PribeVio.Ignite
{
    public class AuthenticationOptions
    {
        #region Properties

        public string Audience { get; set; }

        public string Authority { get; set; }

        #endregion
    }
}
