/*
 * HTTP repository contract with Delete, Get, Post, Patch and Put methods keyed by request URI,
 * plus the inherited settable UnitOfWork. Each method has a twin that takes an extra
 * authentication string after the URI. Get and Post come in raw byte[] and typed TResponse forms,
 * Patch and Put return only a typed response, and Delete returns nothing.
 */
namespace PribeVio.Ignite
{
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading.Tasks;

	public interface IHttpRepository : IRepository
	{
		Task Delete(string requestUri); 
		
		Task Delete(string requestUri, string authentication);

		Task<byte[]> Get(string requestUri);

		Task<byte[]> Get(string requestUri, string authentication);

		Task<TResponse> Get<TResponse>(string requestUri);

		Task<TResponse> Get<TResponse>(string requestUri, string authentication);

		Task<TResponse> Patch<TRequest, TResponse>(string requestUri, TRequest request);

		Task<TResponse> Patch<TRequest, TResponse>(string requestUri, string authentication, TRequest request);

		Task<byte[]> Post<TRequest>(string requestUri, TRequest request);

		Task<byte[]> Post<TRequest>(string requestUri, string authentication, TRequest request);

		Task<TResponse> Post<TRequest, TResponse>(string requestUri, TRequest request);

		Task<TResponse> Post<TRequest, TResponse>(string requestUri, string authentication, TRequest request);

		Task<TResponse> Put<TRequest, TResponse>(string requestUri, TRequest request);

		Task<TResponse> Put<TRequest, TResponse>(string requestUri, string authentication, TRequest request);
	}
}
