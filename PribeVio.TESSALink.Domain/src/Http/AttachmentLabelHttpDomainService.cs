/*
 * Manages attachment labels over the HTTP API. Each call builds a URL from the base address and
 * the tenant, sends the current user's bearer token, and maps AttachmentLabelOutputMessage results
 * to models. The flag-based readers come in pairs: one uses the route with no flag, and the other
 * adds the flag to the query string. Methods taking a LINQ expression read all of the tenant's
 * labels through GetAll and filter them in memory. Creating a label from a name builds the model
 * locally and then reuses the general create.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.WebApi.Messages.AttachmentLabels;
using PribeVio.TESSALink.WebApi.Messages.Shared;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class AttachmentLabelHttpDomainService : DomainService<AttachmentLabel>, IAttachmentLabelDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public AttachmentLabelHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            // A missing repository or current user stops construction with a TESSALinkException
            // that carries the parameter's name.
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // Fixed per instance from the gov flag of the application context's user.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Built on each use, so the user's current token goes with every request.
        /// </summary>
        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        /// <summary>
        /// Returns attachmentLabels configured for Assets.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns>Attachments by the given value.</returns>
        public async Task<IAttachmentLabel[]> GetByForAsset(string tenantId)
        {
            // No flag is sent, so the server's handling of this route alone decides which labels
            // come back.
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/getByForAsset", AccessToken);

            // Each output message becomes one model, in the order it was received.
            var attachmentLabels = output.Select(x => x.ToAttachmentLabel()).ToArray();

            return attachmentLabels;
        }

        public async Task<IAttachmentLabel[]> GetByForAsset(string tenantId, bool isForAsset)
        {
            // bool.ToString puts True or False in the query; for example, isForAsset false gives
            // .../getByForAsset?isForAsset=False.
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/getByForAsset?isForAsset=" + isForAsset, AccessToken);

            var attachmentLabels = output.Select(x => x.ToAttachmentLabel()).ToArray();

            return attachmentLabels;
        }

        /// <summary>
        /// Returns the instance by the given id.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns>Instance by the given id.</returns>
        public async Task<IAttachmentLabel> GetById(string tenantId, string id)
        {
            var url = baseUrl + "/tenant/" + tenantId + "/attachmentLabel/" + id;

            // A null or empty tenant switches to the untenanted path baseUrl/attachmentLabel/{id};
            // otherwise tenant "t1" and id "7" give baseUrl/tenant/t1/attachmentLabel/7.
            if(string.IsNullOrEmpty(tenantId))
            {
                url = baseUrl + "/attachmentLabel/" + id;
            }

            var output = await _httpRepository.Get<AttachmentLabelOutputMessage>(url, AccessToken);

            return output.ToAttachmentLabel();
        }


        /// <summary>
        /// Returns the instances by the given ids.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="ids"></param>
        /// <returns>Instances by the given id.</returns>
        public async Task<IAttachmentLabel[]> GetByIds(string tenantId, string[] ids)
        {
            // The ids form the POST body of the untenanted route baseUrl/attachmentLabel/getByIds,
            // so any number of them go in one request.
            var output = await _httpRepository.Post<string[], AttachmentLabelOutputMessage[]>(baseUrl + "/attachmentLabel/getByIds", AccessToken, ids);

            var attachmentLabels = output.Select(x => x.ToAttachmentLabel()).ToArray();

            return attachmentLabels;
        }

        /// <summary>
        /// Returns the instances by the given name.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="name"></param>
        /// <returns>Instances by the given value.</returns>
        public async Task<IAttachmentLabel[]> GetByName(string tenantId, string name)
        {
            // The name is appended to the path as given, and the result is an array of all the
            // labels the server matches.
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/name/" + name, AccessToken);

            var attachmentLabels = output.Select(x => x.ToAttachmentLabel()).ToArray();

            return attachmentLabels;
        }

        /// <summary>
        /// Searches for attachmentLabel by given search criteria
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="searchCriteria"></param>
        /// <returns>List of attachmentLabels matching the search criteria</returns>
        public async Task<IAttachmentLabel[]> Search(string tenantId, ISearchCriteria<AttachmentLabel> searchCriteria, bool recursive = false)
        {
            // The recursive flag picks the route: tenant "t1" with recursive true posts to
            // baseUrl/tenant/t1/attachmentLabel/search/recursive, and otherwise to .../search.
            var output = await _httpRepository.Post<ISearchCriteria<AttachmentLabel>, AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/" + (recursive ? "search/recursive" : "search"), AccessToken, searchCriteria);
            return output.Select(x => x.ToAttachmentLabel()).ToArray();
        }

        public async Task<IAttachmentLabel> CreateNew(string tenantId, string name)
        {
            // The label is built here from the name and posted like any other new label.
            AttachmentLabel attachmentLabel = AttachmentLabel.CreateNew(tenantId, name);
            // Delegates to the interface overload, which converts the label to an input message
            // and posts it.
            return await CreateNew(tenantId, attachmentLabel);
        }

        public async Task<IAttachmentLabel> CreateNew(string tenantId, IAttachmentLabel attachmentLabel)
        {
            // The as-cast passes on only a concrete AttachmentLabel; any other implementation
            // reaches Create as null.
            var inputMessage = AttachmentLabelInputMessage.Create(attachmentLabel as AttachmentLabel);
            var output = await _httpRepository.Post<AttachmentLabelInputMessage, AttachmentLabelOutputMessage>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel", AccessToken, inputMessage);

            return output.ToAttachmentLabel();
        }

        public async Task Distribute(string tenantId, string[] branchIds, string[] attachmentLabelIds)
        {
            // Branch ids and label ids share one body; because the response type is object,
            // nothing is read back.
            var inputMessage = new DistributeInputMessage { BranchIds = branchIds, Ids = attachmentLabelIds };

            await _httpRepository.Post<DistributeInputMessage, object>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/distribute", AccessToken, inputMessage);
        }

        public async Task<bool> Exists(string tenantId, Expression<System.Func<AttachmentLabel, bool>> expression)
        {
            // An expression cannot travel over HTTP: the tenant's labels are read and tested here.
            var predicate = expression.Compile();
            // All labels are downloaded first. Any stops at the first match, and each item is cast
            // to the concrete AttachmentLabel for the predicate.
            return (await GetAll(tenantId)).Any(x => predicate((AttachmentLabel)x));
        }

        public async Task<IAttachmentLabel[]> GetAll(string tenantId)
        {
            // Full tenant list; Exists and the expression-based Search both filter this result.
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel", AccessToken);

            return output.Select(x => x.ToAttachmentLabel()).ToArray();
        }

        public async Task<IAttachmentLabel[]> GetByForForm(string tenantId)
        {
            // Variant with no flag, like GetByForAsset(tenantId).
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/getByForForm", AccessToken);

            return output.Select(x => x.ToAttachmentLabel()).ToArray();
        }

        public async Task<IAttachmentLabel[]> GetByForForm(string tenantId, bool isForForm)
        {
            // Query form: isForForm true gives .../getByForForm?isForForm=True.
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/getByForForm?isForForm=" + isForForm, AccessToken);

            return output.Select(x => x.ToAttachmentLabel()).ToArray();
        }

        public async Task<IAttachmentLabel[]> GetBySync(string tenantId)
        {
            // No flag is sent; what the sync route returns without one is up to the server.
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/getBySync", AccessToken);

            return output.Select(x => x.ToAttachmentLabel()).ToArray();
        }

        public async Task<IAttachmentLabel[]> GetBySync(string tenantId, bool isSync)
        {
            // Adds isSync=True or isSync=False to the query string.
            var output = await _httpRepository.Get<AttachmentLabelOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/getBySync?isSync=" + isSync, AccessToken);

            return output.Select(x => x.ToAttachmentLabel()).ToArray();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            // Unlike GetById, this always uses the tenant path.
            await _httpRepository.Delete(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/" + id, AccessToken);
        }

        public async Task<IAttachmentLabel[]> Search(string tenantId, Expression<System.Func<AttachmentLabel, bool>> expression)
        {
            // An expression cannot travel over HTTP: the tenant's labels are read and filtered here.
            var predicate = expression.Compile();
            // Unlike the criteria-based Search, this reads GetAll and filters locally, so it never
            // uses the recursive route.
            return (await GetAll(tenantId)).Where(x => predicate((AttachmentLabel)x)).ToArray();
        }

        public async Task<IAttachmentLabel> Update(string tenantId, string id, IAttachmentLabel attachmentLabel)
        {
            var inputMessage = AttachmentLabelInputMessage.Create(attachmentLabel as AttachmentLabel);
            // Only a concrete AttachmentLabel gives Create a non-null argument.
            var output = await _httpRepository.Put<AttachmentLabelInputMessage, AttachmentLabelOutputMessage>(baseUrl + "/tenant/" + tenantId + "/attachmentLabel/" + id, AccessToken, inputMessage);

            return output.ToAttachmentLabel();
        }
    }
}
