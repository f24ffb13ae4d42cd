/*
 * Reads and writes user preferences over HTTP. Each remote call builds a URL under a base address
 * fixed at construction and sends the current user's bearer token. Except for delete, the returned
 * output message is mapped back to the preferences model. Create and update also time their
 * request and record a usage event with the tenant id and a feature label.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Repositories;
using PribeVio.TESSALink.WebApi.Messages.UserPreferences;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TUserPreferences = PribeVio.TESSALink.Model.UserPreferences.UserPreferences;
using IUserPreferences = PribeVio.TESSALink.Model.UserPreferences.IUserPreferences;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class UserPreferencesHttpDomainService : DomainService<TUserPreferences>, IUserPreferencesDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        /// <summary>
        /// Fixed when the instance is built: the government API base for gov users, otherwise the
        /// standard one. A later change to that flag is not seen by this instance.
        /// </summary>
        private readonly string baseUrl;

        public UserPreferencesHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser)
            : base(applicationContext)
        {
            // A missing dependency fails construction at once with a TESSALinkException naming the
            // parameter, rather than failing on the first request.
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken
        {
            get
            {
                // Read on every access, not cached, so each request carries the token the current
                // user holds at that moment.
                return "Bearer " + _currentUser.AccessToken;
            }
        }

        public async Task<IUserPreferences> CreateNew(IUserPreferences userPreferences)
        {
            // Timing starts before the message is built, so the duration covers message creation
            // and the POST. If the POST throws, the await rethrows and no usage event is recorded.
            var processStart = DateTime.UtcNow;
            var inputMessage = Message<UserPreferencesInputMessage>.Create(userPreferences as TUserPreferences);
            var response = await _httpRepository.Post<UserPreferencesInputMessage, UserPreferencesOutputMessage>($"{baseUrl}/userPreferences", AccessToken, inputMessage);
            // The hard cast reads TenantId from the concrete preferences model, so the argument
            // must be that type, not just any IUserPreferences.
            this.InstrumentConnectedClientUsage("ConnectedClient", ((TUserPreferences)userPreferences).TenantId, "Create New User Preferences", processStart);

            return response.ToUserPreferences();
        }

        public async Task<IUserPreferences> GetPreferences()
        {
            var response = await _httpRepository.Get<UserPreferencesOutputMessage>($"{baseUrl}/userPreferences", AccessToken);

            return response.ToUserPreferences();
        }

        public async Task<IUserPreferences> Update(string id, IUserPreferences userPreferences)
        {
            var processStart = DateTime.UtcNow;
            var inputMessage = Message<UserPreferencesInputMessage>.Create(userPreferences as TUserPreferences);
            var response = await _httpRepository.Put<UserPreferencesInputMessage, UserPreferencesOutputMessage>($"{baseUrl}/userPreferences/{id}", AccessToken, inputMessage);
            this.InstrumentConnectedClientUsage("ConnectedClient", ((TUserPreferences)userPreferences).TenantId, "Update User Preferences", processStart);

            return response.ToUserPreferences();
        }

        private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId },
                { eventName + " - Feature Name", feature }
            };

            // Elapsed time is rounded to two decimals, so 0.8371 seconds is reported as 0.84. With
            // eventName "ConnectedClient", the key becomes "ConnectedClient - Duration In
            // Seconds".
            var metrics = new Dictionary<string, double>
            {
                { eventName + " - Duration In Seconds", Math.Round((DateTime.UtcNow - processStart).TotalSeconds, 2) }
            };

            Instrumentation.TrackEvent(eventName, properties, metrics);
        }

        public async Task<IUserPreferences> GetPreferences(string tenantId, string userId)
        {
            // Unlike GetPreferences(), the user is named in the path rather than taken from the token.
            var response = await _httpRepository.Get<UserPreferencesOutputMessage>($"{baseUrl}/tenant/{tenantId}/userPreferences/user/{userId}", AccessToken);

            // The null-conditional turns a null response into a null result instead of throwing,
            // so callers must handle null.
            return response?.ToUserPreferences();
        }

        public async Task RemoveById(string id)
        {
            // Sends no body and returns nothing, and unlike create and update it records no usage
            // event.
            await _httpRepository.Delete($"{baseUrl}/userPreferences/{id}", AccessToken);
        }
    }
}
