/*
 * Hosts a small ASP.NET Core app on a loopback port chosen at start, with a SignalR hub and one
 * POST endpoint. Both share a single SyncServerState registered as a singleton. The hub answers
 * download calls from Documents and records publish calls in Calls or PublishedChanges, while the
 * POST endpoint records a "pull|branch" entry and replies with PullAnswer. Tests fill the state
 * before the client runs and inspect it afterwards, using BaseUrl only after StartAsync has
 * completed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite.Domain.Synchronization;

namespace PribeVio.Ignite.Framework.Tests
{
    /// <summary>
    /// What the server side saw and what it serves: documents by id and the pull answer.
    /// </summary>
    public class SyncServerState
    {
        /// <summary>
        /// Each entry is "tenant|id|v" for a publish, with "remove" in place of v for a removal, or
        /// "pull|branch" for the endpoint. For example, PublishGlobal("x", {"v":2}) records "|x|2",
        /// because the null tenant renders as empty.
        /// </summary>
        public ConcurrentQueue<string> Calls { get; } = new ConcurrentQueue<string>();

        public ConcurrentDictionary<string, JObject> Documents { get; } = new ConcurrentDictionary<string, JObject>();

        public ConcurrentQueue<(string TenantId, JObject Change)> PublishedChanges { get; } = new ConcurrentQueue<(string, JObject)>();

        /// <summary>
        /// The default is an empty JSON array, so a pull with nothing configured returns no items.
        /// </summary>
        public string PullAnswer { get; set; } = "[]";
    }

    /// <summary>
    /// The hub methods the sync client calls, answered from SyncServerState.
    /// </summary>
    public class SyncTestHub : Hub
    {
        private readonly SyncServerState _state;

        public SyncTestHub(SyncServerState state)
        {
            _state = state;
        }

        /// <summary>
        /// The tenant is ignored, so tenant and global downloads draw from the same Documents.
        /// </summary>
        public IdContentsEntry[] DownloadMultiple(string tenantId, string[] ids) => Download(ids);

        public IdContentsEntry[] DownloadMultipleGlobal(string[] ids) => Download(ids);

        public bool PublishChange(string tenantId, JObject change)
        {
            _state.PublishedChanges.Enqueue((tenantId, change));
            return true;
        }

        /// <summary>
        /// A global publish is recorded as a selective sync with a null tenant and no removal.
        /// </summary>
        public bool PublishGlobal(string id, JObject document) => PublishSelectiveSync(null, id, document, false);

        public bool PublishGlobalChange(JObject change) => PublishChange(null, change);

        public bool PublishSelectiveSync(string tenantId, string id, JObject document, bool setRemove)
        {
            _state.Calls.Enqueue($"{tenantId}|{id}|{(setRemove ? "remove" : document?["v"])}");
            return true;
        }

        private IdContentsEntry[] Download(string[] ids)
        {
            // Unknown ids are skipped, and the results keep the order of the requested ids.
            return ids.Where(_state.Documents.ContainsKey)
                .Select(id => new IdContentsEntry(id, _state.Documents[id].ToObject<ExpandoObject>()))
                .ToArray();
        }
    }

    /// <summary>
    /// Kestrel on 127.0.0.1 serving the hub at /synchronizationHub and the pull at /api/certsync/.
    /// </summary>
    public sealed class SyncTestServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private SyncTestServer(WebApplication app, SyncServerState state)
        {
            _app = app;
            State = state;
        }

        /// <summary>
        /// The trailing slash is trimmed, so callers append paths such as "/synchronizationHub".
        /// </summary>
        public string BaseUrl => _app.Urls.First().TrimEnd('/');

        public SyncServerState State { get; }

        public static async Task<SyncTestServer> StartAsync()
        {
            var state = new SyncServerState();
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            // Removing the logging providers keeps the server's logs out of the test output.
            builder.Logging.ClearProviders();
            // Port 0 lets Kestrel pick a free port; the running app's Urls then report it.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Services.AddSingleton(state);
            // The Newtonsoft protocol lets hub methods take JObject arguments, and the client must
            // use the same protocol.
            builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();

            WebApplication app = builder.Build();
            app.MapHub<SyncTestHub>("/synchronizationHub");
            app.MapPost("/api/certsync/{branch}", async (HttpContext context) =>
            {
                state.Calls.Enqueue("pull|" + context.Request.RouteValues["branch"]);
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(state.PullAnswer);
            });

            await app.StartAsync();
            return new SyncTestServer(app, state);
        }

        public async ValueTask DisposeAsync()
        {
            // The app is stopped before it is disposed.
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
