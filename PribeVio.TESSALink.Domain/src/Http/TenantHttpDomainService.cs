/*
 * Client for the remote tenant API. Every method turns its arguments into a route under baseUrl
 * and sends it through IHttpRepository with a bearer token from the current user.
 * TenantOutputMessage or TenantProjectionOutputMessage results are converted to domain objects
 * through ToTenant. The base URL comes from the ServiceUris list in ExternalServiceOptions at
 * construction and then stays fixed for the instance. Reads use GET, while searches and bulk id
 * lookups POST their criteria. State changes such as assigning customers, licensing and opting in
 * or out use PUT, mostly with no body, and each returns the updated tenant; the private Opt helper
 * builds all eight opt routes.
 */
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
        /// <summary>
        /// Stays null when no service entry matches in the constructor. Because C# concatenation
        /// treats null as empty, requests then go to relative paths such as "/tenant".
        /// </summary>
        readonly string baseUrl;

        public TenantHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");
            // Takes the first entry, in list order, whose ServiceName is "tenant" or, for a gov
            // user, "gov", and otherwise "*". Example: with entries [*, tenant], a non-gov user
            // gets the * entry, while a gov user gets the tenant entry because gov users never
            // match "*".
            var item = options.Value.ServiceUris.FirstOrDefault(x => (x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*") || x.ServiceName == "tenant"));
            if (item != null) 
            {
                baseUrl = item.ServiceBaseUri;
            }
        }

        /// <summary>
        /// Built per access, so each request carries whatever token the injected current user holds
        /// at that moment.
        /// </summary>
        string AccessToken => "Bearer " + _currentUser.AccessToken;

        public void ClearCache()
        {
           
        }

        public async Task<ITenant[]> GetAll()
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant", AccessToken);
            // A null result from Get makes Select throw ArgumentNullException. Only
            // GetChildBranches, GetCustomerById and GetReorderContacts use ?. and pass null on
            // instead.
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant[]> GetBranches(string tenantId, bool recursive = false)
        {
            // A null or empty id returns an empty array without sending a request; otherwise the
            // route would be /tenant//branches.
            if (string.IsNullOrEmpty(tenantId))
                return new ITenant[] { };
            // Example: tenantId "t1" with recursive true requests /tenant/t1/branches/recursive,
            // and with recursive false it requests /tenant/t1/branches.
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/branches" + (recursive ? "/recursive" : string.Empty), AccessToken);

            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant> GetById(string id)
        {
            var output = await _httpRepository.Get<TenantOutputMessage>(baseUrl + "/tenant/" + id, AccessToken);
            return output.ToTenant();
        }

        public async Task<ITenant[]> GetByIds(string[] ids)
        {
            var output = await _httpRepository.Post<string[], TenantOutputMessage[]>(baseUrl + "/tenant/getByIds", AccessToken, ids);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant[]> GetCustomers(string id)
        {
            // Returns full ITenant objects; the /project variants below return ITenantProjection
            // from the same kind of route.
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + id + "/customer", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant[]> GetCustomersAndBranches(string id)
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + id + "/customerAndBranches", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant[]> GetCustomersBranchesAndEcoCircleParticipants(string tenantId)
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/customerBranchesAndEcoCircleParticipants", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<string[]> GetHierarchyBranchIds(string tenantId)
        {
            // the calling already function uses Ids, so working a solution into the http service
            var tenants = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/branches/recursive", AccessToken);
            // Uses the same route as GetBranches with recursive true but keeps only each message's
            // Id, with no ITenant mapping. Unlike GetBranches, an empty tenantId is not checked
            // and is sent as it is.
            return tenants.Select(x=> x.Id).ToArray();
        }

        public async Task<ITenantProjection[]> GetProjectedBranches(string tenantId, bool recursive = false)
        {
            if (string.IsNullOrEmpty(tenantId))
                return new ITenantProjection[] { };
            // Same empty-id guard and recursive suffix as GetBranches, on the /project route that
            // returns TenantProjectionOutputMessage.
            var output = await _httpRepository.Get<TenantProjectionOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/branches/project" + (recursive ? "/recursive" : string.Empty), AccessToken);

            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenantProjection[]> GetProjectedCustomers(string id)
        {
            var output = await _httpRepository.Get<TenantProjectionOutputMessage[]>(baseUrl + "/tenant/" + id + "/customer/project", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenantProjection[]> GetProjectedCustomersAndBranches(string id)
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
            // A bool interpolates through ToString, so the query reads includeMyTenant=True or
            // includeMyTenant=False. The criteria travel in the POST body.
            var output = await _httpRepository.Post<ISearchCriteria<TenantProjection>, TenantProjectionOutputMessage[]>($"{baseUrl}/tenant/{id}/customer/project?includeMyTenant={includeMyTenant}", AccessToken, searchCriteria);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant[]> SearchCustomers(string id, ISearchCriteria<Tenant> searchCriteria, bool includeMyTenant = false, bool recursive = false)
        {
            var output = await _httpRepository.Post<ISearchCriteria<Tenant>, TenantOutputMessage[]>($"{baseUrl}/tenant/{id}/customer/search?includeMyTenant={includeMyTenant}", AccessToken, searchCriteria);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant> AssignCustomer(string id, string customerId)
        {
            // Sends PUT with a null body, so the assignment is expressed entirely by the
            // /tenant/{id}/customer/{customerId}/assign route.
            var output = await _httpRepository.Put<object, TenantOutputMessage>(baseUrl + "/tenant/" + id + "/customer/" + customerId + "/assign", AccessToken, null);
            return output.ToTenant();
        }

        public async Task ClearBranches(string tenantId)
        {
            // The object response is discarded, so the returned task only signals completion.
            await _httpRepository.Put<object, object>(baseUrl + "/tenant/" + tenantId + "/branches/clear", AccessToken, null);
        }

        public async Task<ITenant> CreateNew(ITenant tenant)
        {
            // There is no tenant input message; the tenant model is sent as it is.
            var output = await _httpRepository.Post<Tenant, TenantOutputMessage>(baseUrl + "/tenant", AccessToken, tenant as Tenant);
            return output.ToTenant();
        }

        public async Task<ITenant> CreateNewCustomer(string id, ITenant tenant)
        {
            // tenant as Tenant sends null for an ITenant that is not a Tenant. The new customer is
            // created under the parent given by id.
            var output = await _httpRepository.Post<Tenant, TenantOutputMessage>(baseUrl + "/tenant/" + id + "/customer", AccessToken, tenant as Tenant);
            return output.ToTenant();
        }

        public async Task<ITenant> CreateNewReorderContact(string id, Contact contact)
        {
            var output = await _httpRepository.Post<Contact, TenantOutputMessage>(baseUrl + "/tenant/" + id + "/contact/reorder", AccessToken, contact);
            return output.ToTenant();
        }

        public async Task<TenantCompact[]> GetAllCompact()
        {
            // Returned without mapping, because the TenantCompact array from the API is also the
            // domain type.
            return await _httpRepository.Get<TenantCompact[]>(baseUrl + "/tenant/compact", AccessToken);
        }

        public async Task<ITenant[]> GetByName(string name)
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/name/" + name, AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant[]> GetChildBranches(string tenantId)
        {
            // A tenant that is not a head office has no child branches; the server answers with
            // an empty body, which stays null here.
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/childBranches", AccessToken);
            return output?.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant> GetCustomerById(string id, string customerId)
        {
            var output = await _httpRepository.Get<TenantOutputMessage>(baseUrl + "/tenant/" + id + "/customer/" + customerId, AccessToken);
            // ?. returns null instead of throwing when the response deserialises to null.
            return output?.ToTenant();
        }

        public async Task<ITenant[]> GetParentTenants(string id)
        {
            var output = await _httpRepository.Get<TenantOutputMessage[]>(baseUrl + "/tenant/" + id + "/parents", AccessToken);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<IContact> GetPrimaryReorderContact(string id)
        {
            // Deserialises straight into Contact and returns it as IContact, with no output
            // message in between.
            return await _httpRepository.Get<Contact>(baseUrl + "/tenant/" + id + "/contact/reorder/primary", AccessToken);
        }

        public async Task<IContact[]> GetReorderContacts(string id)
        {
            var output = await _httpRepository.Get<Contact[]>(baseUrl + "/tenant/" + id + "/contact/reorder", AccessToken);
            // Each Contact is cast to IContact, and a null response yields null rather than an
            // empty array.
            return output?.Cast<IContact>().ToArray();
        }

        public async Task<ITenant> OptInAttribute(string tenantId, string attributeId)
        {
            // Example: OptInAttribute("t1", "a9") sends PUT /tenant/t1/optIn/attribute/a9 and
            // returns the tenant mapped from the reply.
            return await Opt(tenantId, "optIn", "attribute", attributeId);
        }

        public async Task<ITenant> OptInManufacturer(string tenantId, string manufacturerId)
        {
            return await Opt(tenantId, "optIn", "manufacturer", manufacturerId);
        }

        public async Task<ITenant> OptInStatus(string tenantId, string id)
        {
            // Uses the customStatus segment, the same one OptOutCustomStatus uses for the reverse.
            return await Opt(tenantId, "optIn", "customStatus", id);
        }

        public async Task<ITenant> OptInTag(string tenantId, string tagId)
        {
            return await Opt(tenantId, "optIn", "tag", tagId);
        }

        public async Task<ITenant> OptOutAttribute(string tenantId, string attributeId)
        {
            return await Opt(tenantId, "optOut", "attribute", attributeId);
        }

        public async Task<ITenant> OptOutCustomStatus(string tenantId, string customStatus)
        {
            return await Opt(tenantId, "optOut", "customStatus", customStatus);
        }

        public async Task<ITenant> OptOutManufacturer(string tenantId, string manufacturerId)
        {
            return await Opt(tenantId, "optOut", "manufacturer", manufacturerId);
        }

        public async Task<ITenant> OptOutTag(string tenantId, string tagId)
        {
            return await Opt(tenantId, "optOut", "tag", tagId);
        }

        /// <summary>
        /// PUT /tenant/{tenantId}/{optIn|optOut}/{attribute|manufacturer|customStatus|tag}/{id}, no body.
        /// </summary>
        async Task<ITenant> Opt(string tenantId, string action, string resource, string id)
        {
            // Segments are joined with "/" as given. The action and resource strings come only
            // from the public wrappers above.
            var output = await _httpRepository.Put<object, TenantOutputMessage>(baseUrl + "/tenant/" + tenantId + "/" + action + "/" + resource + "/" + id, AccessToken, null);
            return output.ToTenant();
        }

        public async Task<ITenantProjection[]> Project(Expression<Func<TenantProjection, bool>> expression)
        {
            // An expression cannot travel over HTTP: all projections are fetched and filtered here.
            var predicate = expression.Compile();
            // Each ITenantProjection is cast to TenantProjection because the compiled predicate
            // takes that type; an element of another implementation would throw
            // InvalidCastException.
            return (await Project(SearchCriteria<TenantProjection>.CreateNew())).Where(n => predicate((TenantProjection)n)).ToArray();
        }

        public async Task<ITenantProjection[]> Project(ISearchCriteria<TenantProjection> searchCriteria)
        {
            // The expression overload above calls this one. It forwards the criteria to
            // /tenant/project for the server to apply.
            var output = await _httpRepository.Post<ISearchCriteria<TenantProjection>, TenantProjectionOutputMessage[]>(baseUrl + "/tenant/project", AccessToken, searchCriteria);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task RemoveById(string id)
        {
            await _httpRepository.Delete(baseUrl + "/tenant/" + id, AccessToken);
        }

        public async Task<ITenant> RemoveReorderContact(string id, Contact contact)
        {
            // A DELETE carries no body here, so the contact to remove is put to its own route.
            var output = await _httpRepository.Put<Contact, TenantOutputMessage>(baseUrl + "/tenant/" + id + "/contact/reorder/remove", AccessToken, contact);
            return output.ToTenant();
        }

        public async Task<ITenant[]> Search(ISearchCriteria<Tenant> searchCriteria)
        {
            var output = await _httpRepository.Post<ISearchCriteria<Tenant>, TenantOutputMessage[]>(baseUrl + "/tenant/search", AccessToken, searchCriteria);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant[]> SearchOnlyParents(ISearchCriteria<Tenant> searchCriteria)
        {
            // Same criteria body as Search, posted to /tenant/search/onlyParents instead.
            var output = await _httpRepository.Post<ISearchCriteria<Tenant>, TenantOutputMessage[]>(baseUrl + "/tenant/search/onlyParents", AccessToken, searchCriteria);
            return output.Select(n => n.ToTenant()).ToArray();
        }

        public async Task<ITenant> SetAsLicensed(string tenantId)
        {
            // Licensing is switched by route alone: /licensed here and /unlicensed below, both PUT
            // with no body.
            var output = await _httpRepository.Put<object, TenantOutputMessage>(baseUrl + "/tenant/" + tenantId + "/licensed", AccessToken, null);
            return output.ToTenant();
        }

        public async Task<ITenant> SetAsUnlicensed(string tenantId)
        {
            var output = await _httpRepository.Put<object, TenantOutputMessage>(baseUrl + "/tenant/" + tenantId + "/unlicensed", AccessToken, null);
            return output.ToTenant();
        }

        public async Task<ITenant> UnassignCustomer(string id, string customerId)
        {
            var output = await _httpRepository.Put<object, TenantOutputMessage>(baseUrl + "/tenant/" + id + "/customer/" + customerId + "/unassign", AccessToken, null);
            return output.ToTenant();
        }

        public async Task<ITenant> Update(string id, ITenant tenant)
        {
            // Sends the Tenant model itself, as CreateNew does; tenant as Tenant yields null for
            // other ITenant types.
            var output = await _httpRepository.Put<Tenant, TenantOutputMessage>(baseUrl + "/tenant/" + id, AccessToken, tenant as Tenant);
            return output.ToTenant();
        }

        public async Task<ITenant> UpdateCorporateContact(string id, Contact contact)
        {
            // Replaces the corporate contact with the given Contact by PUT; the reply is the whole
            // tenant, not the contact.
            var output = await _httpRepository.Put<Contact, TenantOutputMessage>(baseUrl + "/tenant/" + id + "/contact/corporate", AccessToken, contact);
            return output.ToTenant();
        }

        public async Task<ITenant> UpdateCustomer(string id, string customerId, ITenant customer)
        {
            // customer as Tenant is sent to /tenant/{id}/customer/{customerId}, so the path
            // carries both the parent id and the customer id.
            var output = await _httpRepository.Put<Tenant, TenantOutputMessage>(baseUrl + "/tenant/" + id + "/customer/" + customerId, AccessToken, customer as Tenant);
            return output.ToTenant();
        }
    }
}
