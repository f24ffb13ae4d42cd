/*
 * Auth0 login contract built on IdentityModel.OidcClient result types: an interactive
 * ShowAuth0Login, a user-info lookup by access token, and a username and password Login that
 * returns an AuthenticationToken.
 */
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using PribeVio.Ignite.Security;

namespace PribeVio.TESSALink.ViewModels.Services
{
	public interface IAuth0Service
	{
		Task<LoginResult> ShowAuth0Login();
		Task<UserInfoResult> GetUserInfoAsync(string accessToken);
		Task<AuthenticationToken> Login(string username, string password);
	}
}
