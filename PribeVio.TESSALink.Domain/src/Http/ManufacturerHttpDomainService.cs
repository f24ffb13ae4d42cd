/*
 * Reads manufacturers from a remote HTTP service whose routes carry no tenant segment. The
 * constructor chooses a base address from the external service list. Each read sends a GET or POST
 * to a manufacturer route with a bearer header from the current user's token. It converts every
 * ManufacturerOutputMessage with ToManufacturer.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.WebApi.Messages.Licenses;
using PribeVio.TESSALink.WebApi.Messages.Manufacturers;
using Microsoft.Extensions.Options;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class ManufacturerHttpDomainService : DomainService<Manufacturer>, IManufacturerDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;

        private readonly string baseUrl;

        public ManufacturerHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");

            // Takes the first configured entry, in list order, named either the user-type key
            // ("gov" or "*") or "manufacturer". With no match, baseUrl stays null and routes begin
            // at "/manufacturer".
            var serviceUri = options.Value.ServiceUris.FirstOrDefault(x => x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*") || x.ServiceName == "manufacturer");
            if (serviceUri != null)
            {
                this.baseUrl = serviceUri.ServiceBaseUri;
            }
        }

        /// <summary>
        /// Recomputed per request, so a changed user token is picked up on the next call.
        /// </summary>
        private string AccessToken => $"Bearer {_currentUser.AccessToken}";

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public void ClearCache()
        {
        }

        public Task<IManufacturer> CreateNew(IManufacturer category)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// onlyOptIn is not included in the request.
        /// </summary>
        public async Task<IManufacturer[]> GetAll(bool onlyOptIn = true)
        {
            var models = (await this._httpRepository.Get<ManufacturerOutputMessage[]>($"{this.baseUrl}/manufacturer", AccessToken))
                .Select(n => n.ToManufacturer()).ToArray();

            return models;
        }

        public async Task<IManufacturer> GetById(string id)
        {
            // A single-object GET, converted directly without Select.
            var manufacturer = await this._httpRepository.Get<ManufacturerOutputMessage>($"{this.baseUrl}/manufacturer/{id}", AccessToken);
            return manufacturer.ToManufacturer();
        }

        public async Task<IManufacturer[]> GetByIds(string[] ids)
        {
            // The ids travel as the POST body, as a plain string array.
            var models = (await this._httpRepository.Post<string[], ManufacturerOutputMessage[]>($"{this.baseUrl}/manufacturer/getByIds", AccessToken, ids))
                .Select(n => n.ToManufacturer()).ToArray();
            return models;
        }

        public Task<IManufacturer[]> GetByName(string name)
        {
            throw new System.NotImplementedException();
        }

        public Task RemoveById(string id)
        {
            throw new System.NotImplementedException();
        }

        public async Task<IManufacturer[]> Search(ISearchCriteria<Manufacturer> searchCriteria, bool onlyOptIn = true)
        {
            // The criteria object is posted as-is, and onlyOptIn is not part of the request.
            var categories = (await this._httpRepository.Post<ISearchCriteria<Manufacturer>, ManufacturerOutputMessage[]>($"{this.baseUrl}/manufacturer/search", AccessToken, searchCriteria)).Select(n => n.ToManufacturer()).ToArray();

            return categories;
        }

        public Task<IManufacturer> Update(string id, IManufacturer category)
        {
            throw new System.NotImplementedException();
        }
    }
}
