/*
 * Implements the asset domain service as a thin client over a remote web API rather than local
 * storage. Each implemented operation builds a tenant-scoped URL from a base address fixed at
 * construction, sends it through the HTTP repository with a bearer token taken from the current
 * user, and converts the returned output messages back into domain assets or projections. Mass
 * actions, creates, updates, deletes and clones wrap the request in a timer and report its
 * duration and a feature label to instrumentation once the request completes. Asset reads normally
 * come back with attribute rows that carry only ids; `ResolveAttributes` fills them in from the
 * attribute service, after every `Update` and after `GetById` when requested.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Dashboard;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tasks;
using PribeVio.TESSALink.WebApi.Messages.Assets;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
	/// <summary>
	/// Registered as the connected variant of the asset service, so callers talking to
	/// `IAssetDomainService` reach the remote API through this class.
	/// </summary>
	[ConnectedDomainService]
	public class AssetHttpDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
	{
		/// <summary>
		/// Used only by `ResolveAttributes`, to look up full attribute records for the ids an
		/// asset's rows carry.
		/// </summary>
		private readonly IAttributeDomainService _attributeDomainService;
		/// <summary>
		/// Read on every request through `AccessToken`, so a token that changes on the current user
		/// is picked up by the next call without rebuilding the service.
		/// </summary>
		private readonly ICurrentUser _currentUser;
		private readonly IHttpRepository _httpRepository;
		/// <summary>
		/// Chosen once in the constructor and prefixed to every request URL; it does not follow
		/// later changes to the user's government flag.
		/// </summary>
		private readonly string baseUrl;

		/// <summary>
		/// A null HTTP repository or current user fails construction immediately with a
		/// `TESSALinkException` naming the parameter. The attribute service is not null-checked
		/// here.
		/// </summary>
		public AssetHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) : base(applicationContext)
		{
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(true);
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
			// The government flag is read from the application context's user, not from the
			// injected `currentUser`. Government users get `GovApiBaseUrl`; everyone else gets
			// `ApiBaseUrl`.
			baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
		}

		/// <summary>
		/// Builds the Authorization header value on each read, for example a stored token "abc"
		/// becomes "Bearer abc". The repository calls receive this string unchanged.
		/// </summary>
		private string AccessToken
		{
			get { return "Bearer " + _currentUser.AccessToken; }
		}

		/// <summary>
		/// Sends the eco circle id and the asset ids as one PUT body to the mass-action endpoint,
		/// then records a usage event.
		/// </summary>
		public async Task AddToEcoCircle(string tenantId, string ecoCircleId, string[] assetIds)
		{
			// Captured before the request so the tracked duration covers the whole network round
			// trip.
			DateTime processTimeStart = DateTime.UtcNow;

            AddToEcoCircleInputMessage inputMessage = new AddToEcoCircleInputMessage
            {
                AssetIds = assetIds,
                EcoCircleId = ecoCircleId
            };

            await _httpRepository.Put<AddToEcoCircleInputMessage, object> ($"{baseUrl}/tenant/{tenantId}/asset/massAction/applyAttachments", AccessToken, inputMessage);

            // Reached only after the PUT completes; if the awaited call throws, no usage event is
            // recorded for this attempt.
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Add Asset to EcoCircle", processTimeStart);
		}

		public Task<string> ApplyAttachmentBySerialNumber(string tenantId, string serialNumber, string fileName, byte[] file)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Applies the same set of attachments to every listed asset in a single PUT request,
		/// rather than one request per asset.
		/// </summary>
		public async Task ApplyAttachments(string tenantId, Attachment[] attachments, string[] assetIds)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            ApplyAttachmentsInputMessage inputMessage = new ApplyAttachmentsInputMessage
            {
                AssetIds = assetIds,
                Attachments = attachments
            };

            await _httpRepository.Put<ApplyAttachmentsInputMessage, object> ($"{baseUrl}/tenant/{tenantId}/asset/massAction/applyAttachments", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Mass Action Apply Attachments", processTimeStart);
		}

		/// <summary>
		/// Sends one template id plus the asset ids to the `replaceTemplate` mass action, so the
		/// server swaps the template on all of them in one call.
		/// </summary>
		public async Task ApplyTemplate(string tenantId, string templateId, string[] assetIds)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            ApplyTemplateInputMessage inputMessage = new ApplyTemplateInputMessage
            {
                AssetIds = assetIds,
                TemplateId = templateId
            };

            await _httpRepository.Put<ApplyTemplateInputMessage, object> ($"{baseUrl}/tenant/{tenantId}/asset/massAction/replaceTemplate", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Mass Action Apply Asset Template", processTimeStart);

        }

		/// <summary>
		/// Issues a GET and awaits only its completion; no response body is read or returned.
		/// </summary>
		public async Task CheckForDuplicates(string tenantId, string assetId)
		{
            await _httpRepository.Get($"{baseUrl}/tenant/{tenantId}/asset/{assetId}/checkForDuplicates", AccessToken);
		}

		public async Task CheckForDuplicates(string tenantId, string assetId, IAsset asset)
		{
            await _httpRepository.Get($"{baseUrl}/tenant/{tenantId}/asset/{assetId}/checkForDuplicates", AccessToken);
		}

		/// <summary>
		/// Posts the raw id array as the body and maps each returned message to an asset, so the
		/// result holds the protected assets the server reports.
		/// </summary>
		public async Task<IAsset[]> CheckProtectedAssetsByIds(string tenantId, string[] assetIds)
		{
            return (await _httpRepository.Post<string[], AssetOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/checkProtectedAssetsByIds", AccessToken, assetIds)).Select(n => n.ToAsset()).ToArray();
        }

		/// <summary>
		/// The new number travels as the POST body string while the source asset id is in the path.
		/// The server's copy is converted to a domain asset after the usage event is tracked.
		/// </summary>
		public async Task<IAsset> Clone(string tenantId, string id, string number)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            AssetOutputMessage result = await _httpRepository.Post<string, AssetOutputMessage> ($"{baseUrl}/tenant/{tenantId}/asset/{id}/clone", AccessToken, number);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Clone Asset", processTimeStart);

            return result.ToAsset();
		}

		/// <summary>
		/// The server builds the new asset from the template and returns it; nothing is saved by
		/// this call.
		/// </summary>
		public async Task<IAsset> CreateFromTemplate(string tenantId, string templateId, bool resolveChildDependencies = false)
		{
            return (await _httpRepository.Get<AssetOutputMessage>($"{baseUrl}/tenant/{tenantId}/asset/createFromTemplate/{templateId}", AccessToken)).ToAsset();
		}

		/// <summary>
		/// Converts the domain asset to an input message, posts it to the asset collection and
		/// returns the server's stored version, which may carry server-assigned values.
		/// </summary>
		public async Task<IAsset> CreateNew(string tenantId, IAsset asset)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            AssetInputMessage inputMessage = AssetInputMessage.Create(asset as Asset);

            AssetOutputMessage result = await _httpRepository.Post<AssetInputMessage, AssetOutputMessage>($"{baseUrl}/tenant/{tenantId}/asset", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Create New Asset", processTimeStart);

            return result.ToAsset();
		}

		/// <summary>
		/// All assets go out in one `createMultiple` request, and one usage event is tracked for
		/// the whole batch. The results are mapped in the order the server returns them.
		/// </summary>
		public async Task<IAsset[]> CreateNew(string tenantId, IAsset[] assets)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            AssetInputMessage[] inputMessage = assets.Select(asset => AssetInputMessage.Create(asset as Asset)).ToArray();

            AssetOutputMessage[] result = await _httpRepository.Post<AssetInputMessage[], AssetOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/massAction/createMultiple", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Create Multiple Assets", processTimeStart);

            return result.Select(n => n.ToAsset()).ToArray();
		}

		/// <summary>
		/// `updateOwnerRelationship` is sent in the query string; a bool formats as "True" or
		/// "False", giving for example `?updateOwnerRelationship=False`. The same basic properties
		/// are applied to every listed asset.
		/// </summary>
		public async Task EditProperties(string tenantId, BasicAssetProperties simpleAsset, string[] assetIds, bool updateOwnerRelationship = false)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            EditAssetPropertiesInputMessage inputMessage = new EditAssetPropertiesInputMessage
            {
                AssetIds = assetIds,
                basicAssetProperties = simpleAsset
            };

            await _httpRepository.Put<EditAssetPropertiesInputMessage, object>($"{baseUrl}/tenant/{tenantId}/asset/massAction/editProperties?updateOwnerRelationship={updateOwnerRelationship}", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Mass Action Edit Asset Properties", processTimeStart);
        }

		public Task<bool> Exists(string tenantId, string id)
		{
			throw new NotImplementedException();
		}

		public Task<bool> Exists(string tenantId, Expression<Func<Asset, bool>> prediacte)
		{
			throw new NotImplementedException();
		}

		public Task<IAsset[]> GetAll(string tenantId)
		{
			throw new NotImplementedException();
		}

		public Task<AssetFeed> GetAssetFeed(string tenantId)
		{
			throw new NotImplementedException();
		}

		public Task<IAsset[]> GetAssetsByStringQuery(string tenantId, bool resolveDependecies = true)
		{
			throw new NotImplementedException();
		}

		public Task<AssetTrends> GetAssetTrends(string tenantId)
		{
			throw new NotImplementedException();
		}

		public Task<IAsset[]> GetByBarcode(string barcode)
		{
			throw new NotImplementedException();
		}

		public Task<IAsset[]> GetByChipId(string chipId)
		{
			throw new NotImplementedException();
		}

		public Task<IAsset> GetById(string id)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Fetches one asset by id within the tenant. Attribute rows are resolved only when
		/// `resolveChildDependencies` is true; otherwise they keep just their ids.
		/// </summary>
		public async Task<IAsset> GetById(string tenantId, string id, bool resolveChildDependencies = false)
		{
            Asset asset = (await _httpRepository.Get<AssetOutputMessage>($"{baseUrl}/tenant/{tenantId}/asset/{id}", AccessToken)).ToAsset();
            // The resolution adds a second round trip, to the attribute service, after the asset
            // GET has completed.
            return resolveChildDependencies ? await ResolveAttributes(asset) : asset;
		}

		/// <summary>
		/// The messages carry each attribute row's id and value, not its attribute (AssetAttribute.Attribute is
		/// not serialized): the rows are given theirs from the attribute service, as the local service does.
		/// </summary>
		private async Task<Asset> ResolveAttributes(Asset asset)
		{
            // An asset with no attribute rows is treated as an empty list, so the lookup below
            // still runs, with an empty id array.
            var rows = asset.Attributes ?? new AssetAttribute[0];
            // Fetches all the needed attributes in one batch call rather than one call per row.
            var attributes = await _attributeDomainService.GetByIds(rows.Select(n => n.Id).ToArray());
            // Each row is matched by id with a linear scan of the fetched attributes. If none
            // matches, the row keeps whatever attribute it already had; if several match, the
            // first one wins.
            foreach (var item in rows)
                item.Attribute = attributes.FirstOrDefault(x => x.Id == item.Id) ?? item.Attribute;
            // The rows are updated in place, so the same asset instance that came in is returned.
            return asset;
		}

		public Task<IAsset[]> GetByIdentifiers(string query)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Posts the id array in the body and maps every returned message to a domain asset.
		/// </summary>
		public async Task<IAsset[]> GetByIds(string tenantId, string[] ids, bool resolveDependecies = true, bool resolveAttributesDependecies = false, bool resolveFormDependencies = false)
		{
            return (await _httpRepository.Post<string[], AssetOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/getByIds", AccessToken, ids)).Select(n => n.ToAsset()).ToArray();
		}

		/// <summary>
		/// Reads the asset's children from the `children` endpoint and maps each message to a
		/// domain asset.
		/// </summary>
		public async Task<IAsset[]> GetChildrenById(string tenantId, string id, bool isRecursive = false)
		{
            return (await _httpRepository.Get<AssetOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/{id}/children", AccessToken)).Select(n => n.ToAsset()).ToArray();
		}

		public Task<IAsset[]> GetComponentsById(string tenantId, string id)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns concrete `Asset` instances rather than `IAsset`, since `ToAsset` already
		/// produces them.
		/// </summary>
		public async Task<Asset[]> GetRelationship(string tenantId, string id, bool includeParentChildren = false, bool includeImediateChildren = true)
		{
            return (await _httpRepository.Get<AssetOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/{id}/relationship", AccessToken)).Select(n => n.ToAsset()).ToArray();
		}

		/// <summary>
		/// Returns the server's yes/no answer directly, for callers that only need to know whether
		/// any protected asset is present.
		/// </summary>
		public async Task<bool> HasProtectedAssetsByIds(string tenantId, string[] assetIds)
		{
            return await _httpRepository.Post<string[], bool>($"{baseUrl}/tenant/{tenantId}/asset/hasProtectedAssetsByIds", AccessToken, assetIds);
		}

		/// <summary>
		/// Packs the template, customer and asset ids into one merge request. The server's schedule
		/// array is returned as is, without conversion.
		/// </summary>
		public async Task<AssetSchedule[]> MergeSchedules(string tenantId, string assetTemplateId, string customerId, string assetId)
		{
            AssetSchedulesMergeInputMessage inputMessage = new AssetSchedulesMergeInputMessage
            {
                AssetTemplateId = assetTemplateId,
                CustomerId = customerId,
                AssetId = assetId
            };

            return await _httpRepository.Post<AssetSchedulesMergeInputMessage, AssetSchedule[]>($"{baseUrl}/tenant/{tenantId}/asset/schedules/merge", AccessToken, inputMessage);
		}

		public Task<IAssetProjection[]> Project(string tenantId, Expression<Func<AssetProjection, bool>> expression, bool resolveDependecies = true)
		{
			throw new NotImplementedException();
		}

        /// <summary>
        /// `recursive` is sent as a query flag, for example `?recursive=True`, and the search
        /// criteria form the POST body. Each returned message is converted with
        /// `ToAssetProjection`.
        /// </summary>
        public async Task<IAssetProjection[]> Project(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, bool resolveDependecies = true, bool recursive = false, bool orderBy = true)
        {
            return (await _httpRepository.Post<ISearchCriteria<AssetProjection>, AssetProjectionOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/project?recursive={recursive}", AccessToken, searchCriteria)).Select(n => n.ToAssetProjection()).ToArray();
        }

		public Task<IAssetProjection[]> Project(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, ISearchCriteria<FormProjection> formSearchCriteria, bool resolveDependecies = true, bool recursive = false, bool orderBy = true)
		{
			throw new NotImplementedException();
		}

		public Task<IAssetProjection[]> ProjectMultipleCriterias(string tenantId, ISearchCriteria<AssetProjection>[] searchCriterias)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clears barcodes on all listed assets with one PUT whose body is the bare id array.
		/// </summary>
		public async Task RemoveBarcode(string tenantId, string[] ids)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            await _httpRepository.Put<string[], object> ($"{baseUrl}/tenant/{tenantId}/asset/massAction/removeBarcode", AccessToken, ids);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Mass Action Remove Asset Barcode", processTimeStart);
		}

		/// <summary>
		/// Deletes one asset by id with an HTTP DELETE, then tracks the deletion as a usage event.
		/// </summary>
		public async Task RemoveById(string tenantId, string id)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/asset/{id}", AccessToken);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Delete Asset", processTimeStart);
		}

		public Task RemoveByIds(string tenantId, string[] ids)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Same request shape as `RemoveBarcode`, aimed at the `removeChipIds` mass action.
		/// </summary>
		public async Task RemoveChipIds(string tenantId, string[] ids)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            await _httpRepository.Put<string[], object> ($"{baseUrl}/tenant/{tenantId}/asset/massAction/removeChipIds", AccessToken, ids);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Mass Action Remove Asset Chip Ids", processTimeStart);
		}

		/// <summary>
		/// Same bare-id PUT as `RemoveChipIds`, sent to a separate endpoint that also scraps the
		/// assets.
		/// </summary>
		public async Task RemoveChipIdsAndScrap(string tenantId, string[] ids)
		{
            DateTime processTimeStart = DateTime.UtcNow;

            await _httpRepository.Put<string[], object> ($"{baseUrl}/tenant/{tenantId}/asset/massAction/removeChipIdsAndScrap", AccessToken, ids);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Mass Action Remove Asset Chip Ids and Scrap", processTimeStart);
		}

		public Task<IAsset[]> ResolveSchedulerStatus(IAsset[] assets)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// With `recursive` true the path becomes `.../asset/search/recursive`; otherwise it is
		/// `.../asset/search`. The criteria are posted as the body.
		/// </summary>
		public async Task<IAsset[]> Search(string tenantId, ISearchCriteria<Asset> searchCriteria, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool resolveChildDependencies = false)
		{
            return (await _httpRepository.Post<ISearchCriteria<Asset>, AssetOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/search{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria)).Select(n => n.ToAsset()).ToArray();
		}

		public Task<IAsset[]> Search(string tenantId, Expression<Func<Asset, bool>> expression, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false)
		{
			throw new NotImplementedException();
		}

		public async Task<IAsset[]> SearchByNumberOrSerialNumber(string tenantId, string number, string serialNumber, int? pageNumber, int? pageSize, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool useContains = true)
		{
            // A fresh criteria object carries only the paging values; the text being searched for
            // goes in the URL path, not the criteria.
            SearchCriteria<Asset> searchCriteria = SearchCriteria<Asset>.CreateNew();
            searchCriteria.PageNumber = pageNumber;
            searchCriteria.PageSize = pageSize;
            // Picks the matching mode by path segment. With `useContains` true and number "A1" the
            // URL ends `/asset/search/A1`; with it false it ends `/asset/search/equal/A1`.
            string equalString = useContains ? string.Empty : "/equal";
            return (await _httpRepository.Post<ISearchCriteria<Asset>, AssetOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/asset/search{equalString}/{number}", AccessToken, searchCriteria)).Select(n => n.ToAsset()).ToArray();
		}

		/// <summary>
		/// Forwards the single text as both the number and the serial number to the overload above,
		/// keeping every other argument as given.
		/// </summary>
		public async Task<IAsset[]> SearchByNumberOrSerialNumber(string tenantId, string numberOrSerialNumber, int? pageNumber, int? pageSize, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool useContains = true)
		{
            return await SearchByNumberOrSerialNumber(tenantId, numberOrSerialNumber, numberOrSerialNumber, pageNumber, pageSize, resolveDependecies, resolveFormsDependencies, recursive, useContains);
		}

		/// <summary>
		/// Uses the same `/recursive` path suffix rule as `Search` and returns the server's count
		/// as an int.
		/// </summary>
		public async Task<int> SearchCount(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, bool recursive = false)
		{
			return await _httpRepository.Post<ISearchCriteria<AssetProjection>, int>($"{baseUrl}/tenant/{tenantId}/asset/searchCount{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria);
		}

		public Task Transfer(string[] ids, string ownerId, string locationId)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Sends the whole asset as an input message with both flags in the query string, for
		/// example `?updateOwnerRelationship=False&amp;resolveDependencies=True`.
		/// </summary>
		public async Task<IAsset> Update(string tenantId, string id, IAsset asset, bool updateOwnerRelationship = false, bool resolveDependencies = true, bool validateDuplicates = true)
		{
            DateTime processTimeStart = DateTime.UtcNow;
            AssetInputMessage inputMessage = AssetInputMessage.Create(asset as Asset);

            AssetOutputMessage result = await _httpRepository.Put<AssetInputMessage, AssetOutputMessage>($"{baseUrl}/tenant/{tenantId}/asset/{id}?updateOwnerRelationship={updateOwnerRelationship}&resolveDependencies={resolveDependencies}", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, $"Update Asset", processTimeStart);

            // Unlike `GetById`, this always resolves attribute rows, so callers get full
            // attributes back after every update. This costs an extra call to the attribute
            // service.
            return await ResolveAttributes(result.ToAsset());
		}

		public Task<bool> UpdateAllSchedules(string tenantId)
		{
            throw new NotImplementedException();
		}

		/// <summary>
		/// Posts the asset ids and returns the server's verdict on whether the form template can be
		/// filled for all of them in one mass action.
		/// </summary>
		public async Task<bool> ValidateMassActionFillForm(string tenantId, string formTemplateId, string[] assetIds)
		{
            return await _httpRepository.Post<string[], bool>($"{baseUrl}/tenant/{tenantId}/asset/massAction/ValidateFillForm/formTemplateId/{formTemplateId}", AccessToken, assetIds);
		}

        #region InstrumentConnectedClientUsage
        /// <summary>
        /// Records one instrumentation event per call, tagged with the tenant and a feature label,
        /// with the duration as a metric.
        /// </summary>
        private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
        {
            Instrumentation.TrackEvent(eventName: eventName,
                                        properties: new System.Collections.Generic.Dictionary<string, string>
                                        {
                                            { "Tenant Id", tenantId },
                                            { $"{eventName} - Feature Name", feature },
                                        },
                                        metrics: new System.Collections.Generic.Dictionary<string, double>
                                        {
                                            { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) }
                                        });
        }
        #endregion
    }
}
