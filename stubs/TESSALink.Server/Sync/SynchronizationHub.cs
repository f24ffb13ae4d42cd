// Part of the stand-in for the app's backend: the SignalR hub the sync client (PribeVio.Ignite.Synchronization.Client) calls.
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;

namespace TESSALink.Server.Sync
{
    /// <summary>
    /// Documents go up (PublishSelectiveSync, PublishGlobal) and down (DownloadMultiple) by id;
    /// changes go onto the tenant's chain (PublishChange) or the global one (PublishGlobalChange).
    /// A published document is stored and handed to the domain's fan-out, which puts it on the
    /// chains of every tenant that sees it.
    /// </summary>
    public class SynchronizationHub : Hub
    {
        private readonly ServerSynchronizationDomainService _synchronization;
        private readonly ISynchronizationRepository _documents;

        public SynchronizationHub(ISynchronizationDomainService synchronization, ISynchronizationRepository documents)
        {
            _synchronization = (ServerSynchronizationDomainService)synchronization;
            _documents = documents;
        }

        public Task<IdContentsEntry[]> DownloadMultiple(string tenantId, string[] ids) => DownloadDocuments(tenantId, ids);

        public Task<IdContentsEntry[]> DownloadMultipleGlobal(string[] ids) => DownloadDocuments(null, ids);

        public async Task<ExpandoObject> Download(string tenantId, string id) => (await DownloadDocuments(tenantId, new[] { id })).FirstOrDefault()?.Contents;

        public Task<ExpandoObject> DownloadGlobal(string id) => Download(null, id);

        public async Task<bool> PublishSelectiveSync(string tenantId, string id, JObject document, bool setRemove)
        {
            if (string.IsNullOrEmpty(id) || (document == null && !setRemove))
            {
                return false;
            }

            ExpandoObject expando = ToExpando(document);
            await _synchronization.AddCustomPublishedDocument(tenantId, id, expando, setRemove);

            // The stored copy (marked deleted for a removal) is what the other tenants receive.
            ExpandoObject stored = await _documents.Exists(tenantId, id) ? await _documents.Get(tenantId, id) : expando;
            if (stored != null)
            {
                ((IDictionary<string, object>)stored)["id"] = id;
                await _synchronization.AddCustomChange(tenantId, id, stored);
            }

            return true;
        }

        public Task<bool> PublishGlobal(string id, JObject document) => PublishSelectiveSync(null, id, document, false);

        public async Task<bool> PublishChange(string tenantId, JObject change)
        {
            Change received = change?.ToObject<Change>();
            if (received == null)
            {
                return false;
            }

            await _synchronization.AddChange(tenantId, received);
            return true;
        }

        public Task<bool> PublishGlobalChange(JObject change) => PublishChange(null, change);

        public async Task<bool> PublishMetricsDocument(string tenantId, string id, JObject document)
        {
            if (string.IsNullOrEmpty(id) || document == null)
            {
                return false;
            }

            return await _documents.Publish(tenantId, id, ToExpando(document));
        }

        public async Task<JObject> GetServerBranch(string tenantId)
        {
            ServerBranch branch = await _synchronization.GetOrCreateBranch(tenantId);
            return JObject.FromObject(branch);
        }

        /// <summary>
        /// A client branch that starts at the server chain's current head.
        /// </summary>
        public async Task<JObject> CreateClientBranch(string tenantId)
        {
            ServerBranch branch = await _synchronization.GetOrCreateBranch(tenantId);
            return JObject.FromObject(branch.CreateClientBranch());
        }

        public Task<JObject> CreateGlobalClientBranch() => CreateClientBranch(null);

        private async Task<IdContentsEntry[]> DownloadDocuments(string tenantId, string[] ids)
        {
            var result = new List<IdContentsEntry>();
            foreach (string id in (ids ?? new string[0]).Distinct())
            {
                if (!string.IsNullOrEmpty(id) && await _documents.Exists(tenantId, id))
                {
                    result.Add(new IdContentsEntry(id, await _documents.Get(tenantId, id)));
                }
            }

            return result.ToArray();
        }

        private static ExpandoObject ToExpando(JObject document)
        {
            return document == null ? null : JsonConvert.DeserializeObject<ExpandoObject>(document.ToString(Formatting.None), new ExpandoObjectConverter());
        }
    }
}
