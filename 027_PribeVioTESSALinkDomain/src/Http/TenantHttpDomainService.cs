using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.WebApi.Messages.Tenants;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IHttpRepository = PribeVio.Ignite.IHttpRepository;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public partial class TenantHttpDomainService : HttpDomainService<Tenant>, ITenantDomainService
    {
        readonly IHttpRepository _httpRepository;
        readonly ICurrentUser _currentUser;
        readonly string baseUrl;

        public TenantHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");
            var item = options.Value.ServiceUris.FirstOrDefault(x => (x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*") || x.ServiceName == "tenant"));
            if (item != null) 
            {
                baseUrl = item.ServiceBaseUri;
            }
        }

        string AccessToken => "Bearer " + _currentUser.AccessToken;

        public void ClearCache()
        {
           
        }

        public async Task<Model.Tenants.ITenant[]> GetAll()
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenant[]> GetBranches(string tenantId, bool recursive = false)
        {
            if (string.IsNullOrEmpty(tenantId))
                return new ITenant[] { };
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/branches" + (recursive ? "/recursive" : string.Empty), AccessToken);

            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenant> GetById(string id)
        {
            var output = await _httpRepository.Get<TenantOutputMessage>(baseUrl + "/tenant/" + id, AccessToken);
            return output.ToTenant();
        }

        public async Task<Model.Tenants.ITenant[]> GetByIds(string[] ids)
        {
            var output = await _httpRepository.Post<string[], TenantOutputMessage[]>(baseUrl + "/tenant/getByIds", AccessToken, ids);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenant[]> GetCustomers(string id)
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + id + "/customer", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenant[]> GetCustomersAndBranches(string id)
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + id + "/customerAndBranches", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenant[]> GetCustomersBranchesAndEcoCircleParticipants(string tenantId)
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/customerBranchesAndEcoCircleParticipants", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<string[]> GetHierarchyBranchIds(string tenantId)
        {
            // the calling already function uses Ids, so working a solution into the http service
            var tenants = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/branches/recursive", AccessToken);
            return tenants.Select(x=> x.Id).ToArray();
        }

        public async Task<ITenantProjection[]> GetProjectedBranches(string tenantId, bool recursive = false)
        {
            if (string.IsNullOrEmpty(tenantId))
                return new ITenantProjection[] { };
            var output = await _httpRepository.Get<TenantProjectionOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/branches/project" + (recursive ? "/recursive" : string.Empty), AccessToken);

            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenantProjection[]> GetProjectedCustomers(string id)
        {
            var output = await _httpRepository.Get<TenantProjectionOutputMessage[]>(baseUrl + "/tenant/" + id + "/customer/project", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenantProjection[]> GetProjectedCustomersAndBranches(string id)
        {
            var output = await _httpRepository.Get<TenantProjectionOutputMessage[]>(baseUrl + "/tenant/" + id + "/customerAndBranches/project", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public Task<bool> IsTenantOnMyBranchHierarchy(string tenantId, bool recursive = false)
        {
            return Task.FromResult(true);
        }

        public async Task<ITenantProjection[]> ProjectCustomers(string id, ISearchCriteria<TenantProjection> searchCriteria, bool includeMyTenant = false, bool recursive = false)
        {
            var output = await _httpRepository.Post<ISearchCriteria<TenantProjection>, TenantProjectionOutputMessage[]>($"{baseUrl}/tenant/{id}/customer/project?includeMyTenant={includeMyTenant}", AccessToken, searchCriteria);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<Model.Tenants.ITenant[]> SearchCustomers(string id, ISearchCriteria<Tenant> searchCriteria, bool includeMyTenant = false, bool recursive = false)
        {
            var output = await _httpRepository.Post<ISearchCriteria<Tenant>, TenantOutputMessage[]>($"{baseUrl}/tenant/{id}/customer/search?includeMyTenant={includeMyTenant}", AccessToken, searchCriteria);
            return output.Select(n => n.ToTenant()).ToArray();
        }
    }
}
