/*
 * Exposes form template operations by forwarding each one to a remote web API over HTTP. Each
 * method builds a route from a base URL fixed at construction and, for most routes, the tenant id.
 * It sends the request through the injected HTTP repository with the current user's bearer token
 * and maps the returned output messages back to model objects with ToFormTemplate. Writes first
 * turn the model into a FormTemplateInputMessage. Exists is the one method that also works
 * locally, fetching the tenant's templates and filtering them in memory.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.WebApi.Messages.FormTemplates;
using PribeVio.TESSALink.WebApi.Messages.Shared;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http;


[ConnectedDomainService]
public class FormTemplateHttpDomainService : DomainService<FormTemplate>, IFormTemplateDomainService
{
	private readonly IHttpRepository _httpRepository;
	private readonly ICurrentUser _currentUser;
	private readonly string baseUrl;
	/// <summary>
	/// Rebuilt on every read, so each request carries the token the current user holds at that
	/// moment rather than one captured at construction.
	/// </summary>
	private string AccessToken => $"Bearer {_currentUser.AccessToken}";

	public FormTemplateHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
	{
		_httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
		_currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
		// The API root is picked once per instance: government users go to GovApiBaseUrl and
		// everyone else to ApiBaseUrl. The instance keeps the choice made for the user present
		// when it was built.
		baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
	}

	public async Task<IFormTemplate[]> GetAll(string tenantId, bool recursive = false)
	{
		return (await _httpRepository.Get<FormTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formTemplate", AccessToken)).Select(n => n.ToFormTemplate()).ToArray();
	}

	public async Task<IFormTemplate> GetById(string tenantId, string id)
	{
		var url = $"{baseUrl}/tenant/{tenantId}/formTemplate/{id}";
		// With no tenant id the request goes to the untenanted formTemplate route.
		if (string.IsNullOrEmpty(tenantId))
		{
			url = $"{baseUrl}/formTemplate/{id}";
		}
		return (await _httpRepository.Get<FormTemplateOutputMessage>(url, AccessToken)).ToFormTemplate();
	}

	public async Task<IFormTemplate[]> GetByIds(string tenantId, string[] ids)
	{
		// The ids travel in the POST body to the untenanted getByIds route; tenantId does not
		// appear in the URL.
		return (await _httpRepository.Post<string[], FormTemplateOutputMessage[]>($"{baseUrl}/formTemplate/getByIds", AccessToken, ids)).Select(n => n.ToFormTemplate()).ToArray();
	}

	public async Task<IFormTemplate[]> GetByName(string tenantId, string name)
	{
		var result = await _httpRepository.Post<string, FormTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/formTemplate/getByName", AccessToken, name);
		// The endpoint answers with a single message, which is wrapped in a one-element array to
		// fit the array-returning signature.
		return new[] { result.ToFormTemplate() };
	}

	public async Task<IFormTemplate> CreateNew(string tenantId, IFormTemplate formTemplate)
	{
		// The as cast yields null for any IFormTemplate that is not a FormTemplate, and that null
		// is what reaches FormTemplateInputMessage.Create.
		var inputMessage = FormTemplateInputMessage.Create(formTemplate as FormTemplate);
		return (await _httpRepository.Post<FormTemplateInputMessage, FormTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/formTemplate", AccessToken, inputMessage)).ToFormTemplate();
	}

	public async Task<IFormTemplate[]> GetAll(string tenantId, string ownerId)
	{
		return (await _httpRepository.Get<FormTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formTemplate/owner/{ownerId}", AccessToken)).Select(n => n.ToFormTemplate()).ToArray();
	}

	public async Task<IFormTemplate[]> Search(string tenantId, ISearchCriteria<FormTemplate> searchCriteria, bool recursive = false)
	{
		// With recursive true the route gains a suffix: tenant "t1" gives
		// .../tenant/t1/formTemplate/search/recursive, while false ends the route at /search. The
		// criteria object is the request body.
		return (await _httpRepository.Post<ISearchCriteria<FormTemplate>, FormTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formTemplate/search{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria)).Select(n => n.ToFormTemplate()).ToArray();
	}

	public async Task<IFormTemplate[]> SearchIncludingParents(string tenantId, ISearchCriteria<FormTemplate> searchCriteria, bool recursive = false)
	{
		return (await _httpRepository.Post<ISearchCriteria<FormTemplate>, FormTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formTemplate/search/includingParents{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria)).Select(n => n.ToFormTemplate()).ToArray();
	}

	public async Task<IFormTemplate> Update(string tenantId, string id, IFormTemplate formTemplate)
	{
		var inputMessage = FormTemplateInputMessage.Create(formTemplate as FormTemplate);
		return (await _httpRepository.Put<FormTemplateInputMessage, FormTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/formTemplate/{id}", AccessToken, inputMessage)).ToFormTemplate();
	}

	public async Task RemoveById(string tenantId, string id)
	{
		await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/formTemplate/{id}", AccessToken);
	}

	public async Task<bool> Exists(string tenantId, Expression<Func<FormTemplate, bool>> expression)
	{
		// An expression cannot travel over HTTP: the tenant's templates are read and tested here.
		var predicate = expression.Compile();
		// GetAll(tenantId) binds to the overload whose recursive parameter defaults to false,
		// because the owner overload has no default. Each result is cast to FormTemplate, so a
		// mapped object of another type would throw InvalidCastException.
		return (await GetAll(tenantId)).Any(n => predicate((FormTemplate)n));
	}

	/// <summary>
	/// A null formTypeId interpolates as empty text and the bool as True or False. For example,
	/// formTypeId null with isDistributeAction false gives
	/// ?formTypeId=&amp;isDistributeAction=False.
	/// </summary>
	public async Task<IFormTemplate> Clone(string tenantId, string id, string name, string formTypeId = null, bool isDistributeAction = false)
	{
		// The new name is the whole request body, a bare string; the options go in the query.
		return (await _httpRepository.Post<string, FormTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/formTemplate/{id}/clone?formTypeId={formTypeId}&isDistributeAction={isDistributeAction}", AccessToken, name)).ToFormTemplate();
	}

	public async Task Distribute(string tenantId, string[] branchIds, string[] formTemplateIds)
	{
		var inputMessage = new DistributeInputMessage { BranchIds = branchIds, Ids = formTemplateIds };
		// The response is read as object and discarded, so the method only waits for the call to
		// finish.
		await _httpRepository.Post<DistributeInputMessage, object>($"{baseUrl}/tenant/{tenantId}/formTemplate/distribute", AccessToken, inputMessage);
	}

	public async Task<IFormTemplate> GetOrDistributeFormTemplate(string tenantId, string targetTenantId, string sourceTemplateId)
	{
		// No body is sent and the target tenant is part of the route. The null-conditional call
		// returns null when the response comes back null instead of mapping it.
		return (await _httpRepository.Post<object, FormTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/formTemplate/{sourceTemplateId}/getOrDistribute/{targetTenantId}", AccessToken, null))?.ToFormTemplate();
	}
}
