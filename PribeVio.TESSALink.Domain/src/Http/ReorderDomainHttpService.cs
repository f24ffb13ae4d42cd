/*
 * Sends reorder requests for a tenant to a remote web API over HTTP, maps the replies back to
 * reorder objects, and records how long each write took. The constructor fixes a base URL from the
 * context user's IsGovUser flag, and the bearer token is read from the injected current user on
 * every call. Create, update and delete note a start time, await the HTTP call, then pass that
 * time to InstrumentConnectedClientUsage. That method tracks one event with the tenant, a feature
 * name and the elapsed seconds. Reads, search and the e-mail send are not timed, and asset ids,
 * when given, travel in the input message's AssetIds.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Reorders;
using PribeVio.TESSALink.WebApi.Messages.Reorder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService()]
    public partial class ReorderDomainHttpService : DomainService<Reorder>, IReorderDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public ReorderDomainHttpService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            this._httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            this._currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // Chosen once per instance: GovApiBaseUrl for a user flagged IsGovUser, ApiBaseUrl
            // otherwise.
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken { get { return "Bearer " + _currentUser.AccessToken; } }
        public async Task<IReorder> CreateNew(string tenantId, IReorder reorder)
        {
            // Taken before the message is built, so the tracked duration covers message creation
            // as well as the round trip.
            DateTime processStart = DateTime.UtcNow;

            ReorderInputMessage inputMessage = Message<ReorderInputMessage>.Create<Reorder>(reorder as Reorder);
            var result = (await _httpRepository.Post<ReorderInputMessage, ReorderOutputMessage>($"{baseUrl}/tenant/{tenantId}/reorder", AccessToken, inputMessage));

            // Runs only after the post returns; if the call throws, the exception leaves the
            // method and no usage event is recorded.
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Create New Reorder", processStart);

            return result.ToReorder();
        }

        /// <summary>
        /// Uses the same endpoint and event name as the single-argument overload. Here, though, the
        /// asset ids are attached to the message and the server's reply is discarded, so callers
        /// get no reorder back.
        /// </summary>
        public async Task CreateNew(string tenantId, string[] assetIds, IReorder reorder)
        {
            DateTime processStart = DateTime.UtcNow;

            ReorderInputMessage inputMessage = Message<ReorderInputMessage>.Create<Reorder>(reorder as Reorder);
            inputMessage.AssetIds = assetIds;
            await _httpRepository.Post<ReorderInputMessage, ReorderOutputMessage>($"{baseUrl}/tenant/{tenantId}/reorder", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Create New Reorder", processStart);
        }

        public async Task<IReorder[]> GetAll(string tenantId)
        {
            var results = await _httpRepository.Get<ReorderOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/reorder", AccessToken);
            return results.Select(n => n.ToReorder()).ToArray();
        }

        public async Task<IReorder> GetById(string tenantId, string id)
        {
            var result = await _httpRepository.Get<ReorderOutputMessage>($"{baseUrl}/tenant/{tenantId}/reorder/{id}", AccessToken);
            // A null reply yields null here instead of a mapped reorder.
            return result?.ToReorder();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            DateTime processStart = DateTime.UtcNow;

            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/reorder/{id}", AccessToken);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Delete Reorder", processStart);
        }

        public async Task<IReorder[]> Search(string tenantId, ISearchCriteria<Reorder> searchCriteria)
        {
            var results = await _httpRepository.Post<ISearchCriteria<Reorder>, ReorderOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/reorder/search", AccessToken, searchCriteria);
            return results.Select(n => n.ToReorder()).ToArray();
        }

        /// <summary>
        /// The asset ids ride on the reorder message, as in CreateNew with asset ids; the server
        /// builds and sends the e-mail.
        /// </summary>
        public async Task SendReorderEmail(string tenantId, string[] assetIds, IReorder reorder)
        {
            ReorderInputMessage inputMessage = Message<ReorderInputMessage>.Create<Reorder>(reorder as Reorder);
            inputMessage.AssetIds = assetIds;
            // The reply is read as a plain object and ignored; only completion or an exception
            // reaches the caller.
            await _httpRepository.Post<ReorderInputMessage, object>($"{baseUrl}/tenant/{tenantId}/reorder/sendEmail", AccessToken, inputMessage);
        }

        public async Task<IReorder> Update(string tenantId, string id, IReorder reorder)
        {
            DateTime processStart = DateTime.UtcNow;

            ReorderInputMessage inputMessage = Message<ReorderInputMessage>.Create<Reorder>(reorder as Reorder);
            var result = await _httpRepository.Put<ReorderInputMessage, ReorderOutputMessage>($"{baseUrl}/tenant/{tenantId}/reorder/{id}", AccessToken, inputMessage);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Update Reorder", processStart);

            return result.ToReorder();
        }

        /// <summary>
        /// Builds the property and metric maps keyed by the event name. With eventName
        /// ConnectedClient the keys are Tenant Id, ConnectedClient - Feature Name and
        /// ConnectedClient - Duration In Seconds.
        /// </summary>
        private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
                 {
                     {"Tenant Id", tenantId},
                     {eventName + " - Feature Name", feature}
                 };

            var metrics = new Dictionary<string, double>
                 {
                     {eventName + " - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2)}
                 };

            // One event per timed call, sent with the two maps built above.
            Instrumentation.TrackEvent(eventName, properties, metrics);
        }
    }
}
