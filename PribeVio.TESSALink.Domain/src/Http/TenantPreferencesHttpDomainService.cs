/*
 * Reads and writes a tenant's preferences through the remote API, with every route under
 * /tenant/{tenantId}/tenantPreferences. Writes first convert the ITenantPreferences to a
 * TenantPreferencesInputMessage. Replies come back as TenantPreferencesOutputMessage and are
 * mapped with ToTenantPreferences. The base URL is chosen once at construction from the current
 * user's gov flag.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.WebApi.Messages.TenantPreferences;
using PribeVio.TESSALink.WebApi.Messages.Tenants;
using System;
using System.Threading.Tasks;
using IDomainService = PribeVio.Ignite.IDomainService;
using IHttpRepository = PribeVio.Ignite.IHttpRepository;
using Tenant = PribeVio.TESSALink.Model.Tenants.Tenant;

namespace PribeVio.TESSALink.Domain.Http
{
	[ConnectedDomainService]
	public partial class TenantPreferencesHttpDomainService : DomainService<Tenant>, ITenantPreferencesDomainService
	{
		readonly IHttpRepository _httpRepository;
		readonly string baseUrl;

		public TenantPreferencesHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository) : base(applicationContext)
		{
			_httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
			// Gov users get GovApiBaseUrl and everyone else gets ApiBaseUrl, fixed for the life of
			// the instance.
			baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;

		}

		/// <summary>
		/// Reads the token from the inherited CurrentUser on every request, since no ICurrentUser
		/// is injected here.
		/// </summary>
		string AccessToken => "Bearer " + CurrentUser.AccessToken;

		public async Task<ITenantPreferences> GetByTenant(string tenantId)
		{
			var output = await _httpRepository.Get<TenantPreferencesOutputMessage>(baseUrl + "/tenant/" + tenantId + "/tenantPreferences", AccessToken);
			return output.ToTenantPreferences();
		}

		public async Task<ITenantPreferences> CreateNew(string tenantId, ITenantPreferences preferences)
		{
			// For a preferences object of another ITenantPreferences implementation, the as cast
			// yields null, and Create receives that null.
			var inputMessage = TenantPreferencesInputMessage.Create(preferences as global::PribeVio.TESSALink.Model.TenantPreferences.TenantPreferences);
			var output = await _httpRepository.Post<TenantPreferencesInputMessage, TenantPreferencesOutputMessage>(baseUrl + "/tenant/" + tenantId + "/tenantPreferences", AccessToken, inputMessage);
			return output.ToTenantPreferences();
		}

		public async Task RemoveById(string tenantId, string id)
		{
			// The path carries both the tenant id and the preferences id:
			// /tenant/{tenantId}/tenantPreferences/{id}.
			await _httpRepository.Delete(baseUrl + "/tenant/" + tenantId + "/tenantPreferences/" + id, AccessToken);
		}

		public async Task<ITenantPreferences> Update(string tenantId, string id, ITenantPreferences preferences)
		{
			var inputMessage = TenantPreferencesInputMessage.Create(preferences as global::PribeVio.TESSALink.Model.TenantPreferences.TenantPreferences);
			// Same conversion as CreateNew, sent with PUT to the id-specific route.
			var output = await _httpRepository.Put<TenantPreferencesInputMessage, TenantPreferencesOutputMessage>(baseUrl + "/tenant/" + tenantId + "/tenantPreferences/" + id, AccessToken, inputMessage);
			return output.ToTenantPreferences();
		}
	}
}
