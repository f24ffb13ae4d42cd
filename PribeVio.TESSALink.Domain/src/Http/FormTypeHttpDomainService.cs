/*
 * Forwards form type operations to a remote HTTP service, taking its base URL from the external
 * service list rather than from the application options. Each method composes a route, sends it
 * through the HTTP repository with the current user's bearer token and maps FormTypeOutputMessage
 * results to model objects; writes go through FormTypeInputMessage. Exists reads all form types of
 * the tenant and tests the predicate in memory.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.WebApi.Messages.FormTypes;
using PribeVio.TESSALink.WebApi.Messages.Shared;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http;

[ConnectedDomainService]
public class FormTypeHttpDomainService : DomainService<FormType>, IFormTypeDomainService
{
	private readonly IHttpRepository _httpRepository;
	private readonly ICurrentUser _currentUser;

	private readonly string baseUrl;
	private string AccessToken => $"Bearer {_currentUser.AccessToken}";

	public FormTypeHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
	{
		_httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
		_currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
		// The first entry in list order that matches wins. That is either a "gov" entry for
		// government users or a "*" entry for others, or any entry named "form-type". For a
		// non-government user with entries [form-type, *], the form-type entry is chosen.
		var formTypesUri = options.Value.ServiceUris.FirstOrDefault(x => x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*") || x.ServiceName == "form-type");
		// With no match baseUrl stays null, which interpolates as empty text, so routes then start
		// with /tenant/....
		if (formTypesUri is not null)
		{
			baseUrl = formTypesUri.ServiceBaseUri;
		}
	}

	public async Task<IFormType> GetById(string tenantId, string id)
	{
		var url = $"{baseUrl}/tenant/{tenantId}/formType/{id}";
		// A null or empty tenant id selects the untenanted route, so id "f1" gives
		// {baseUrl}/formType/f1.
		if (string.IsNullOrEmpty(tenantId))
		{
			url = $"{baseUrl}/formType/{id}";
		}
		return (await _httpRepository.Get<FormTypeOutputMessage>(url, AccessToken)).ToFormType();
	}

	public async Task<IFormType[]> GetByIds(string tenantId, string[] ids)
	{
		return (await _httpRepository.Post<string[], FormTypeOutputMessage[]>($"{baseUrl}/formType/getByIds", AccessToken, ids)).Select(n => n.ToFormType()).ToArray();
	}

	public async Task<IFormType> CreateNew(string tenantId, IFormType assetTemplate)
	{
		// Any IFormType that is not a FormType becomes null here before it reaches
		// FormTypeInputMessage.Create.
		var inputMessage = FormTypeInputMessage.Create(assetTemplate as FormType);
		return (await _httpRepository.Post<FormTypeInputMessage, FormTypeOutputMessage>($"{baseUrl}/tenant/{tenantId}/formType", AccessToken, inputMessage)).ToFormType();
	}

	public async Task<IFormType[]> GetAll(string tenantId)
	{
		return (await _httpRepository.Get<FormTypeOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formType", AccessToken)).Select(n => n.ToFormType()).ToArray();
	}

	public async Task<IFormType[]> GetByName(string tenantId, string modelNumber)
	{
		// The value is placed into the path as given, under a name route that returns an array of
		// matches.
		return (await _httpRepository.Get<FormTypeOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formType/name/{modelNumber}", AccessToken)).Select(n => n.ToFormType()).ToArray();
	}

	public async Task<IFormType[]> Search(string tenantId, ISearchCriteria<FormType> searchCriteria, bool recursive = false)
	{
		return (await _httpRepository.Post<ISearchCriteria<FormType>, FormTypeOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/formType/search{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria)).Select(n => n.ToFormType()).ToArray();
	}

	public async Task<IFormType> Update(string tenantId, string id, IFormType assetTemplate)
	{
		var inputMessage = FormTypeInputMessage.Create(assetTemplate as FormType);
		return (await _httpRepository.Put<FormTypeInputMessage, FormTypeOutputMessage>($"{baseUrl}/tenant/{tenantId}/formType/{id}", AccessToken, inputMessage)).ToFormType();
	}

	public async Task RemoveById(string tenantId, string id)
	{
		await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/formType/{id}", AccessToken);
	}

	public async Task<bool> Exists(string tenantId, Expression<Func<FormType, bool>> predicate)
	{
		// An expression cannot travel over HTTP: the tenant's form types are read and tested here.
		var test = predicate.Compile();
		// Each mapped result is cast to FormType for the compiled predicate, and Any stops at the
		// first match.
		return (await GetAll(tenantId)).Any(n => test((FormType)n));
	}

	public async Task Distribute(string tenantId, string[] branchIds, string[] formTypeIds)
	{
		var inputMessage = new DistributeInputMessage { BranchIds = branchIds, Ids = formTypeIds };
		// Branch ids and form type ids go in a DistributeInputMessage, and the reply is read as
		// object and ignored.
		await _httpRepository.Post<DistributeInputMessage, object>($"{baseUrl}/tenant/{tenantId}/formType/distribute", AccessToken, inputMessage);
	}
}
