/*
 * Reads a tenant's licenses from a remote HTTP service rather than from a local store. The
 * constructor picks one base address from the configured external service list. Each read appends
 * a tenant-scoped route to that address and sends it through the HTTP repository with a bearer
 * header built from the current user's token. Every returned message is then mapped to a license
 * model. The base address is chosen once, so an instance stays bound to the address picked for the
 * user present when it was built.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.WebApi.Messages.Licenses;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class LicenseHttpDomainService : HttpDomainService<License>, ILicenseDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;

        /// <summary>
        /// Stays null when no configured entry matches. String interpolation renders null as empty,
        /// so request URLs then begin at "/tenant/".
        /// </summary>
        private readonly string baseUrl;

        public LicenseHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");

            // Takes the first entry, in configured order, whose name is either the user-type key
            // or "tenant". For example, a non-gov user with entries [tenant, *] gets the "tenant"
            // entry because it comes first. The gov flag comes from the application context's
            // user, not from the injected current user.
            var serviceUri = options.Value.ServiceUris.FirstOrDefault(x => x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*") || x.ServiceName == "tenant");
            if(serviceUri != null)
            {
                this.baseUrl = serviceUri.ServiceBaseUri;
            }
        }

        /// <summary>
        /// Evaluated on every read, so each request carries the token the current user holds at
        /// that moment, formatted as a bearer authorization value.
        /// </summary>
        private string AccessToken => $"Bearer {_currentUser.AccessToken}";

        public Task<ILicense> AssignToUser(string tenantId, string permission, User user)
        {
            throw new System.NotImplementedException();
        }

        public Task<int> Count(string tenantId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense> CreateNew(string tenantId, ILicense license, int quantity)
        {
            throw new System.NotImplementedException();
        }

        public Task<License[]> Distribute(string tenantId, string branchId, string[] licenseIds)
        {
            throw new System.NotImplementedException();
        }

        public async Task<ILicense[]> GetAll(string tenantId)
        {
            // Each LicenseOutputMessage is converted with ToLicense, and the result keeps the
            // order the service returned.
            var licenses = (await this._httpRepository.Get<LicenseOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/license", AccessToken)).Select(n => n.ToLicense()).ToArray();
            return licenses;
        }

        public async Task<ILicense[]> GetAllocated(string tenantId)
        {
            // Same shape as GetAll but on the allocated sub-route, so the service does the
            // filtering to allocated licenses, not this code.
            var licenses = (await this._httpRepository.Get<LicenseOutputMessage[]>($"{this.baseUrl}/tenant/{tenantId}/license/allocated", AccessToken)).Select(n => n.ToLicense()).ToArray();

            return licenses;
        }

        public Task<ILicense> GetById(string tenantId, string id)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense[]> GetByUser(string tenantId, string userId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense[]> GetUnAllocated(string tenantId)
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> HasAnyInUse(string tenantId, string permission)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense> RegisterLicense(string tenantId, User user, string permission, string hardwareId)
        {
            throw new System.NotImplementedException();
        }

        public Task RemoveById(string tenantId, string id)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense> RevokeFromUser(string tenantId, string permission, string userId)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense[]> Search(string tenantId, ISearchCriteria<License> searchCriteria, bool recursive = false)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense[]> Search(string tenantId, Expression<Func<License, bool>> expression)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense> Update(string tenantId, string id, ILicense license)
        {
            throw new System.NotImplementedException();
        }

        public Task<ILicense> ValidateLicense(string tenantId, User user, string hardwareId, string licenseId)
        {
            throw new System.NotImplementedException();
        }
    }
}
