/*
 * Reads and writes a tenant's locations through a remote HTTP API. The constructor picks the base
 * address once from the application options, either the gov or the standard one. Every call
 * appends a tenant-scoped route, attaches a bearer header from the current user's token and maps
 * each LocationOutputMessage back to a location. Create, update and delete also time themselves.
 * After the request completes, they report the duration and feature name as an instrumentation
 * event.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.WebApi.Messages.Locations;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class LocationHttpDomainService : DomainService<Location>, ILocationDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;

        private readonly string baseUrl;

        public LocationHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");
            // Gov users are sent to GovApiBaseUrl and all others to ApiBaseUrl. The choice reads
            // the application context's user, not the injected current user, and is not revisited
            // afterwards.
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Rebuilt on each read, so every request uses the token the current user holds at call
        /// time.
        /// </summary>
        private string AccessToken => $"Bearer {_currentUser.AccessToken}";

        public Task<ILocation> ChangeOrder(string tenantId, string id, int newOrder)
        {
            throw new NotImplementedException();
        }

        public Task<ILocation> ChangeParentLocation(string tenantId, string id, string newParentLocationId)
        {
            throw new NotImplementedException();
        }

        public async Task<ILocation> CreateNew(string tenantId, ILocation location)
        {
            // Taken before the request so the reported duration covers the whole round trip. If
            // the POST throws, the tracking call below is never reached and no event is recorded.
            var startDate = DateTime.UtcNow;
            // The as cast yields null for any ILocation implementation that is not a Location, and
            // that null is what gets wrapped.
            var message = Message<LocationInputMessage>.Create(location as Location);
            var result = await this._httpRepository.Post<LocationInputMessage, LocationOutputMessage>($"{this.baseUrl}/tenant/{tenantId}/location", AccessToken, message);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Create New Location", startDate);

            return result.ToLocation();
        }

        public Task<ILocation> CreateRootLocation(string tenantId)
        {
            throw new NotImplementedException();
        }

        public async Task<ILocation[]> GetAll(string tenantId)
        {
            // Each returned message is mapped with ToLocation, keeping the order the service sent.
            return (await this._httpRepository.Get<LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location", AccessToken)).Select(n => n.ToLocation()).ToArray();
        }

        public async Task<ILocation[]> GetAllChildren(string tenantId, string locationid)
        {
            // Which descendants count as children is decided by the remote route; nothing is
            // filtered here.
            var locations = (await this._httpRepository.Get<LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location/{locationid}/childLocations", AccessToken)).Select(n => n.ToLocation()).ToArray();

            return locations;
        }

        public Task<ILocation[]> GetAllChildrenByMultipleIds(string tenantId, string[] locationids)
        {
            throw new NotImplementedException();
        }

        public Task<ILocation[]> GetAllCustomersLocations(ITenant[] customers)
        {
            throw new NotImplementedException();
        }

        public async Task<ILocation> GetById(string tenantId, string id)
        {
            // A single-object GET, so the response is converted directly rather than through
            // Select.
            var result = await this._httpRepository.Get<LocationOutputMessage>($"{this.baseUrl}/tenant/{tenantId}/location/{id}", AccessToken);
            return result.ToLocation();
        }

        /// <summary>
        /// The ids go in the POST body; resolveDependences is not sent.
        /// </summary>
        public async Task<ILocation[]> GetByIds(string tenantId, string[] ids, bool resolveDependences = true)
        {
            // Unlike create and update, the ids are posted as a bare string array with no Message
            // wrapper.
            var locations = (await this._httpRepository.Post<string[], LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location/getByIds", AccessToken, ids)).Select(n => n.ToLocation()).ToArray();

            return locations;
        }

        public async Task<ILocation[]> GetByName(string tenantId, string name)
        {
            // The name becomes a path segment, so the route is the only place the match is
            // decided.
            var locations = (await this._httpRepository.Get<LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location/name/{name}", AccessToken)).Select(n => n.ToLocation()).ToArray();

            return locations;
        }

        public Task<ILocation[]> GetChildLocationsById(string tenantId, string id)
        {
            throw new NotImplementedException();
        }

        public async Task<ILocation[]> GetCustomerAndBranchLocations(string tenantId)
        {
            return (await this._httpRepository.Get<LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location/customerAndBranchLocations", AccessToken)).Select(n => n.ToLocation()).ToArray();
        }

        public async Task<ILocation[]> GetCustomerBranchAndEcoCircleParticipantLocations(string tenantId)
        {
            return (await this._httpRepository.Get<LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location/customerBranchAndEcoCircleParticipantLocations", AccessToken)).Select(n => n.ToLocation()).ToArray();
        }

        public Task<ILocation> GetParentLocationById(string tenantId, string id)
        {
            throw new NotImplementedException();
        }

        public Task<ILocation> GetRootLocation(string tenantId)
        {
            throw new NotImplementedException();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            var startDate = DateTime.UtcNow;
            // Timing starts before the DELETE and is only reported after it finishes without an
            // exception.
            await this._httpRepository.Delete($"{this.baseUrl}/tenant/{tenantId}/location/{id}", AccessToken);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Delete Location", startDate);
        }

        public async Task<ILocation[]> Search(string tenantId, ISearchCriteria<Location> searchCriteria, bool recursive = false)
        {
            // The criteria object is posted as the body, and the recursive flag is not part of the
            // request.
            var locations = (await this._httpRepository.Post<ISearchCriteria<Location>, LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location/search", AccessToken, searchCriteria)).Select(n => n.ToLocation()).ToArray();

            return locations;
        }

        public async Task<ILocation[]> SearchByCustomers(string tenantId, ISearchCriteria<Location> searchCriteria)
        {
            // Posts the same body as Search, but to the customer-scoped route.
            var locations = (await this._httpRepository.Post<ISearchCriteria<Location>, LocationOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/location/searchByCustomers", AccessToken, searchCriteria)).Select(n => n.ToLocation()).ToArray();

            return locations;
        }

        public async Task<ILocation> Update(string tenantId, string id, ILocation location)
        {
            var startDate = DateTime.UtcNow;
            var message = Message<LocationInputMessage>.Create(location as Location);
            // PUT to the id-specific route. The id comes from the argument, not from the location
            // object being sent.
            var result = await this._httpRepository.Put<LocationInputMessage, LocationOutputMessage>($"{this.baseUrl}/tenant/{tenantId}/location/{id}", AccessToken, message);

            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Update Location", startDate);

            return result.ToLocation();
        }

        private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
        {
            // Property keys combine the event name with fixed suffixes. For example, eventName
            // "ConnectedClient" gives the key "ConnectedClient - Feature Name".
            var properties = new System.Collections.Generic.Dictionary<string, string> { { "Tenant Id", tenantId }, { $"{eventName} - Feature Name", feature } };
            // Elapsed seconds are rounded to two decimals, so 1.2371 s is reported as 1.24.
            // Math.Round without a mode rounds exact midpoints to the even digit.
            var metrics = new System.Collections.Generic.Dictionary<string, double> { { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) } };
            // Instrumentation is provided by the DomainService base class.
            this.Instrumentation.TrackEvent(eventName, properties, metrics);
        }
    }
}
