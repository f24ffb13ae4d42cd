/*
 * Drives hose string records and their timers through a remote web API, with one HTTP call per
 * method under the tenant's hoseSTSTimer route. Calls carry the current user's bearer token, and
 * results are mapped back with ToHoseString, or with ToLocation for the staging connection.
 * Create, update and delete also time themselves: each takes the UTC start before the request and,
 * once the request completes, reports a usage event with the elapsed seconds through the base
 * class's Instrumentation. Start, stop and the get-or-create lookups are issued as GET requests.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.WebApi.Messages.HoseStrings;
using PribeVio.TESSALink.WebApi.Messages.Locations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http;

[ConnectedDomainService]
public class HoseSTSTimerHttpDomainService : DomainService<HoseString>, IHoseSTSTimerDomainService
{
	private readonly IHttpRepository _httpRepository;
	private readonly ICurrentUser _currentUser;
	private readonly string baseUrl;
	private string AccessToken => $"Bearer {_currentUser.AccessToken}";

	public HoseSTSTimerHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
	{
		_httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
		_currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
		// Government users get GovApiBaseUrl and all others ApiBaseUrl, fixed for the lifetime of
		// the instance.
		baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
	}

	public async Task<IHoseString> AddAssetsToHoseString(string tenantId, string hoseStringId, string[] assetIds)
	{
		// The asset ids are the POST body, the hose string id sits in the route, and the hose
		// string returned by the server is mapped and handed back.
		return (await _httpRepository.Post<string[], HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/addAssetsToHoseString/{hoseStringId}", AccessToken, assetIds)).ToHoseString();
	}

	public async Task<IHoseString> CreateNew(string tenantId, IHoseString hoseString)
	{
		DateTime startDate = DateTime.UtcNow;
		// The model reaches Message<HoseStringInputMessage>.Create through an as cast, so an
		// IHoseString that is not a HoseString is passed on as null.
		var result = await _httpRepository.Post<HoseStringInputMessage, HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer", AccessToken, Message<HoseStringInputMessage>.Create(hoseString as HoseString));
		// Runs only after the awaited request returns; if the request throws, no usage event is
		// recorded.
		InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Create New Hose String", startDate);
		return result.ToHoseString();
	}

	public async Task<IHoseString[]> GetAll(string tenantId)
	{
		return (await _httpRepository.Get<HoseStringOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer", AccessToken)).Select(n => n.ToHoseString()).ToArray();
	}

	public async Task<IHoseString> GetByAssetId(string tenantId, string assetId)
	{
		// The null-conditional call returns null when the response is null instead of mapping it.
		return (await _httpRepository.Get<HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/getByAssetId/{assetId}", AccessToken))?.ToHoseString();
	}

	public async Task<IHoseString> GetById(string tenantId, string id)
	{
		return (await _httpRepository.Get<HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/{id}", AccessToken)).ToHoseString();
	}

	public async Task<IHoseString> GetOrCreateByLocationId(string tenantId, string locationId)
	{
		// The location id is in the route, and the answer is a hose string rather than a location.
		return (await _httpRepository.Get<HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/getOrCreateByLocationId/{locationId}", AccessToken)).ToHoseString();
	}

	public async Task<ILocation> GetOrCreateStagingConnection(string tenantId)
	{
		// Returns a location rather than a hose string, mapped by ToLocation.
		return (await _httpRepository.Get<LocationOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/getOrCreateStagingConnection", AccessToken)).ToLocation();
	}

	public async Task<IHoseString> RemoveAssetsFromHoseString(string tenantId, string hoseStringId, string[] assetIds)
	{
		// Removal uses PUT with the asset ids as the body, while adding uses POST.
		return (await _httpRepository.Put<string[], HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/removeAssetsFromHoseString/{hoseStringId}", AccessToken, assetIds)).ToHoseString();
	}

	public async Task RemoveById(string tenantId, string id)
	{
		DateTime startDate = DateTime.UtcNow;
		await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/{id}", AccessToken);
		// Delete has no result to map, so the event follows the awaited call directly.
		InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Delete Hose String", startDate);
	}

	public async Task<IHoseString> Start(string tenantId, string hoseStringId)
	{
		// Sent as a GET with the hose string id in the route; the hose string in the reply is
		// mapped and returned.
		return (await _httpRepository.Get<HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/start/{hoseStringId}", AccessToken)).ToHoseString();
	}

	public async Task<IHoseString> Stop(string tenantId, string hoseStringId)
	{
		return (await _httpRepository.Get<HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/stop/{hoseStringId}", AccessToken)).ToHoseString();
	}

	public async Task<IHoseString[]> GetByIds(string tenantId, string[] ids, bool resolveDependences = true)
	{
		// Only the ids are sent, as the POST body.
		return (await _httpRepository.Post<string[], HoseStringOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/getByIds", AccessToken, ids)).Select(n => n.ToHoseString()).ToArray();
	}

	public async Task<IHoseString> Update(string tenantId, string id, IHoseString hoseString)
	{
		DateTime startDate = DateTime.UtcNow;
		var result = await _httpRepository.Put<HoseStringInputMessage, HoseStringOutputMessage>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/{id}", AccessToken, Message<HoseStringInputMessage>.Create(hoseString as HoseString));
		InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Update Hose String", startDate);
		return result.ToHoseString();
	}

	public async Task<IHoseString[]> Search(string tenantId, Ignite.Search.ISearchCriteria<HoseString> searchCriteria, bool recursive = false)
	{
		// ISearchCriteria carries its Ignite.Search prefix because that namespace is not imported
		// in this file. The recursive flag adds /recursive to the route.
		return (await _httpRepository.Post<Ignite.Search.ISearchCriteria<HoseString>, HoseStringOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/hoseSTSTimer/search{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria)).Select(n => n.ToHoseString()).ToArray();
	}

	/// <summary>
	/// Builds one telemetry event with two string properties and one numeric metric.
	/// </summary>
	private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
	{
		// With eventName "ConnectedClient", the property keys become "Tenant Id" and
		// "ConnectedClient - Feature Name".
		var properties = new Dictionary<string, string> { { "Tenant Id", tenantId }, { $"{eventName} - Feature Name", feature } };
		// The duration runs from processStart to now and is rounded to two decimals, so a request
		// that started 1.2345 s earlier records 1.23.
		var metrics = new Dictionary<string, double> { { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) } };
		Instrumentation.TrackEvent(eventName, properties, metrics);
	}
}
