using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.WebApi.Messages.FormTemplates;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http;


/// <summary>
/// Client for form templates over the remote web API; the base URL is fixed at construction from
/// whether the current user is a gov user.
/// </summary>
[ConnectedDomainService]
public class FormTemplateHttpDomainService : DomainService<FormTemplate>, IFormTemplateDomainService
{
	private readonly IHttpRepository _httpRepository;
	private readonly ICurrentUser _currentUser;
	private readonly string baseUrl;
	/// <summary>
	/// Read on every call, so a token refreshed on the current user is picked up without rebuilding
	/// the service.
	/// </summary>
	private string AccessToken => $"Bearer {_currentUser.AccessToken}";

	public FormTemplateHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
	{
		_httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
		_currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
		// The choice between the gov and the standard API base URL is made once here, so a later
		// change to IsGovUser does not affect this instance.
		baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
	}

	public async Task<IFormTemplate[]> GetAll(string tenantId, bool recursive = false)
	{
		var results = (await _httpRepository.Get<FormTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formTemplate", AccessToken)).Select(n => n.ToFormTemplate()).ToArray();
		return results;
	}

	public async Task<IFormTemplate> GetById(string tenantId, string id)
	{
		var url = $"{baseUrl}/tenant/{tenantId}/formTemplate/{id}";
		// With no tenant id the request goes to the formType route instead of the tenant-scoped
		// formTemplate route.
		if (string.IsNullOrEmpty(tenantId))
		{
			url = $"{baseUrl}/formType/{id}";
		}
		return (await _httpRepository.Get<FormTemplateOutputMessage>(url, AccessToken)).ToFormTemplate();
	}

	public async Task<IFormTemplate[]> GetByIds(string tenantId, string[] ids)
	{
		// Unlike the other calls this route has no tenant segment, so tenantId does not affect the
		// request.
		var results = (await _httpRepository.Post<string[], FormTemplateOutputMessage[]>($"{baseUrl}/formTemplate/getByIds", AccessToken, ids)).Select(n => n.ToFormTemplate()).ToArray();
		return results;
	}

	public async Task<IFormTemplate[]> GetByName(string tenantId, string name)
	{
		var result = await _httpRepository.Post<string, FormTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/formTemplate/getByName", AccessToken, name);
		// The server returns a single template, which is wrapped so the result always holds
		// exactly one element.
		return new[] { result.ToFormTemplate() };
	}
}
