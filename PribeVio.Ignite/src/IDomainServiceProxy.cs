/*
 * Proxy factory contract for IDomainService interfaces, selected by default, by a
 * useConnectedServices flag, or by an ApplicationMode, each with an optional serviceUri.
 */
namespace PribeVio.Ignite
{
	public interface IDomainServiceProxy
	{

		TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(string serviceUri = null)
			where TDomainServiceInterface : IDomainService;

		TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(bool useConnectedServices, string serviceUri = null)
			where TDomainServiceInterface : IDomainService;

		TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(ApplicationMode applicationMode, string serviceUri = null)
			where TDomainServiceInterface : IDomainService;
	}
}
