/*
 * Serves tag reads and writes by calling a remote REST API rather than a local store. Each method
 * builds a route under baseUrl and sends it through IHttpRepository with a bearer token. The
 * returned TagOutputMessage values are mapped back to ITag through ToTag. The base URL is chosen
 * once in the constructor from the current user's gov flag, so an instance keeps that choice for
 * its lifetime, while the token is read anew on every request.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.WebApi.Messages.Tags;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public partial class TagHttpDomainService : DomainService<Tag>, ITagDomainService
    {
        readonly IHttpRepository _httpRepository;
        readonly ICurrentUser _currentUser;
        readonly string baseUrl;

        public TagHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");
            // Gov users get GovApiBaseUrl and everyone else gets ApiBaseUrl. This is evaluated
            // once here, so a later change to IsGovUser does not move this instance to the other
            // API. The check reads applicationContext.CurrentUser, while AccessToken reads the
            // injected currentUser.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Built on each access, so a refreshed token on the current user is used by the next
        /// request. The value is "Bearer " followed by the raw token.
        /// </summary>
        string AccessToken => "Bearer " + _currentUser.AccessToken;

        public void ClearCache()
        {

        }

        public async Task<ITag[]> GetAll(bool onlyOptIn = true)
        {
            var tags = await _httpRepository.Get<TagOutputMessage[]>(baseUrl + "/tag", AccessToken);
            return tags.Select(n => n.ToTag()).ToArray();
        }

        public async Task<ITag> GetById(string id)
        {
            var result = await _httpRepository.Get<TagOutputMessage>(baseUrl + "/tag/" + id, AccessToken);
            return result.ToTag();
        }

        public async Task<ITag[]> GetByIds(string[] ids)
        {
            // The whole id array goes in one POST body to /tag/getByIds rather than into the path.
            var results = await _httpRepository.Post<string[], TagOutputMessage[]>(baseUrl + "/tag/getByIds", AccessToken, ids);
            return results.Select(n => n.ToTag()).ToArray();
        }

        public async Task<ITag[]> Search(ISearchCriteria<Tag> searchCriteria, bool onlyOptIn = true)
        {
            var results = await _httpRepository.Post<ISearchCriteria<Tag>, TagOutputMessage[]>(baseUrl + "/tag/search", AccessToken, searchCriteria);
            return results.Select(n => n.ToTag()).ToArray();
        }

        public async Task<ITag> CreateNew(ITag tag)
        {
            // For an ITag of another implementation, tag as Tag yields null, and
            // TagInputMessage.Create then receives that null.
            var inputMessage = TagInputMessage.Create(tag as Tag);
            var result = await _httpRepository.Post<TagInputMessage, TagOutputMessage>(baseUrl + "/tag", AccessToken, inputMessage);
            return result.ToTag();
        }

        public async Task<ITag[]> GetByName(string name)
        {
            var results = await _httpRepository.Get<TagOutputMessage[]>(baseUrl + "/tag/name/" + name, AccessToken);
            return results.Select(n => n.ToTag()).ToArray();
        }

        public async Task RemoveById(string id)
        {
            await _httpRepository.Delete(baseUrl + "/tag/" + id, AccessToken);
        }

        public async Task<ITag> Update(string id, ITag tag)
        {
            var inputMessage = TagInputMessage.Create(tag as Tag);
            // Same conversion as CreateNew, but sent with PUT to /tag/{id}, with the id taken from
            // the parameter.
            var result = await _httpRepository.Put<TagInputMessage, TagOutputMessage>(baseUrl + "/tag/" + id, AccessToken, inputMessage);
            return result.ToTag();
        }
    }
}
