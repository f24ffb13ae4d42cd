/*
 * Reads and maintains attributes over HTTP, under a single /attribute path with no tenant segment.
 * The base address comes from the configured external service URIs rather than the application
 * options, and it is picked at construction. Every call then sends the current user's bearer token
 * and maps AttributeOutputMessage results to models. SetAttributesFields sends a form together
 * with asset attributes and returns the form the server sends back.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.WebApi.Messages.Attributes;
using PribeVio.TESSALink.WebApi.Messages.Forms;
using Microsoft.Extensions.Options;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class AttributeHttpDomainService : HttpDomainService<Attribute>, IAttributeDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public AttributeHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // FirstOrDefault takes the first configured entry whose name is "attribute" or,
            // depending on the user's gov flag, "gov" or "*"; list order decides between them. For
            // a non-gov user with entries "attribute" then "*", the "attribute" entry is used.
            var uri = options.Value.ServiceUris.FirstOrDefault(x => (x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*")) || (x.ServiceName == "attribute"));
            // With no matching entry, baseUrl stays null, and because null concatenates as empty,
            // the URLs below begin with "/attribute".
            if (uri != null)
            {
                baseUrl = uri.ServiceBaseUri;
            }
        }

        /// <summary>
        /// Read on each request, so the token sent is the one the current user holds at that
        /// moment.
        /// </summary>
        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        public void ClearCache()
        {
        }

        public async Task<IAttribute[]> GetAll(bool onlyOptIn = true, string tenantId = null)
        {
            var output = await _httpRepository.Get<AttributeOutputMessage[]>(baseUrl + "/attribute", AccessToken);

            // Every output message is mapped to a model, in the order the server returned them.
            var attributes = output.Select(x => x.ToAttribute()).ToArray();

            return attributes;
        }

        public async Task<IAttribute> GetById(string id)
        {
            var output = await _httpRepository.Get<AttributeOutputMessage>(baseUrl + "/attribute/" + id, AccessToken);

            return output.ToAttribute();
        }

        public async Task<IAttribute[]> GetByIds(string[] ids)
        {
            // The ids are the POST body, so any number of them travel in one request.
            var output = await _httpRepository.Post<string[], AttributeOutputMessage[]>(baseUrl + "/attribute/getByIds", AccessToken, ids);

            var attributes = output.Select(x => x.ToAttribute()).ToArray();

            return attributes;
        }

        public async Task<Form> SetAttributesFields(Form form, AssetAttribute[] assetAttributes)
        {
            // The form and the asset attributes go in one message; the answer is a form output
            // message, which is mapped back to a Form.
            var inputMessage = new AttributeSetFormInputMessage()
            {
                AssetAttributes = assetAttributes,
                Form = form
            };
            var output = await _httpRepository.Post<AttributeSetFormInputMessage, FormOutputMessage>(baseUrl + "/attribute/setAttributeFields", AccessToken, inputMessage);

            return output.ToForm();
        }

        public async Task<IAttribute> CreateNew(IAttribute attribute)
        {
            // Only a concrete Attribute is converted; other IAttribute implementations reach
            // Create as null through the as-cast.
            var inputMessage = AttributeInputMessage.Create(attribute as Attribute);
            var output = await _httpRepository.Post<AttributeInputMessage, AttributeOutputMessage>(baseUrl + "/attribute", AccessToken, inputMessage);

            return output.ToAttribute();
        }

        public async Task<IAttribute[]> GetByName(string name)
        {
            // The name is appended to the path as given, and an array of all matches is returned.
            var output = await _httpRepository.Get<AttributeOutputMessage[]>(baseUrl + "/attribute/name/" + name, AccessToken);

            return output.Select(x => x.ToAttribute()).ToArray();
        }

        public async Task RemoveById(string id)
        {
            await _httpRepository.Delete(baseUrl + "/attribute/" + id, AccessToken);
        }

        /// <summary>
        /// With onlyOptIn true and tenantId null, the query becomes ?onlyOptIn=True&amp;tenantId=,
        /// because null concatenates as an empty string.
        /// </summary>
        public async Task<IAttribute[]> Search(ISearchCriteria<Attribute> searchCriteria, bool onlyOptIn = true, string tenantId = null)
        {
            // The opt-in flag and the tenant whose opt-ins apply go in the query string.
            var output = await _httpRepository.Post<ISearchCriteria<Attribute>, AttributeOutputMessage[]>(baseUrl + "/attribute/search?onlyOptIn=" + onlyOptIn + "&tenantId=" + tenantId, AccessToken, searchCriteria);

            return output.Select(x => x.ToAttribute()).ToArray();
        }

        public async Task<IAttribute> Update(string id, IAttribute attribute)
        {
            var inputMessage = AttributeInputMessage.Create(attribute as Attribute);
            var output = await _httpRepository.Put<AttributeInputMessage, AttributeOutputMessage>(baseUrl + "/attribute/" + id, AccessToken, inputMessage);

            return output.ToAttribute();
        }
    }
}
