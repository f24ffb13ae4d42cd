// Part of the stand-in for the app's backend: the HTTP pull ("CertSync") the sync client (PribeVio.Ignite.Synchronization.Client) calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.DataReplication;
using PribeVio.Ignite.Domain.Synchronization;
using TESSALink.Server.SignIn;
using File = PribeVio.Ignite.Domain.Files.File;

namespace TESSALink.Server.Sync
{
    /// <summary>
    /// POST {certSyncURL}global and {certSyncURL}{tenantId} answer the changes since the body's
    /// startDate, filtered by its owners, locations and completed date. The first pull of a tenant,
    /// POST {certSyncURL}{tenantId}/{instanceId}, runs as a job whose answer is written to the
    /// sync-results blob container ({ID}-OUTPUT.JSON, then {ID}-RESULT.JSON), which the client polls.
    /// </summary>
    public static class CertSyncEndpoints
    {
        /// <summary>
        /// startDate is the device's clock; changes this much older are sent again rather than missed.
        /// </summary>
        public static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(5);

        public static void MapCertSync(this IEndpointRouteBuilder app, ServerSettings settings, string prefix)
        {
            app.MapPost(prefix + "/global", async (HttpContext context) =>
            {
                if (!await Authorize(context, null))
                {
                    return;
                }

                PullRequest request = await PullRequest.Read(context.Request);
                var synchronization = (ServerSynchronizationDomainService)context.RequestServices.GetRequiredService<ISynchronizationDomainService>();
                Change[] changes = await synchronization.Pull(null, request.From, request.ToOptions());
                await SignInEndpoints.Json(context, 200, JArray.FromObject(changes));
            });

            app.MapPost(prefix + "/{tenantId}", async (HttpContext context, string tenantId) =>
            {
                if (!await Authorize(context, tenantId))
                {
                    return;
                }

                PullRequest request = await PullRequest.Read(context.Request);
                var synchronization = (ServerSynchronizationDomainService)context.RequestServices.GetRequiredService<ISynchronizationDomainService>();
                Change[] changes = await synchronization.Pull(tenantId, request.From, request.ToOptions());
                await SignInEndpoints.Json(context, 200, JArray.FromObject(changes));
            });

            app.MapPost(prefix + "/{tenantId}/{instanceId}", async (HttpContext context, string tenantId, string instanceId) =>
            {
                if (!await Authorize(context, tenantId))
                {
                    return;
                }

                PullRequest request = await PullRequest.Read(context.Request);
                DateTime createdTime = DateTime.UtcNow;
                var result = new JObject
                {
                    ["instanceId"] = instanceId,
                    ["name"] = "CertSync",
                    ["input"] = request.Body,
                    ["customStatus"] = null,
                    ["createdTime"] = createdTime
                };

                using IServiceScope scope = context.RequestServices.CreateScope();
                var results = scope.ServiceProvider.GetRequiredService<IFileReplicationRepository<File>>();
                string id = instanceId.ToUpperInvariant();
                JArray output = new JArray();

                try
                {
                    var synchronization = (ServerSynchronizationDomainService)scope.ServiceProvider.GetRequiredService<ISynchronizationDomainService>();
                    Change[] changes = await synchronization.Pull(tenantId, request.From, request.ToOptions());
                    output = JArray.FromObject(changes);

                    await results.Add(settings.SyncResultsContainer, File.CreateNew(settings.SyncResultsContainer, id + "-OUTPUT.JSON", Encoding.UTF8.GetBytes(output.ToString(Formatting.None))));
                    result["runtimeStatus"] = "Completed";
                    // The status carries the job's answer as the function returned it (status code and value).
                    result["output"] = new JObject { ["statusCode"] = "200", ["value"] = output };
                }
                catch (Exception exception)
                {
                    context.RequestServices.GetRequiredService<ILogger<ServerSettings>>().LogError(exception, "Pull {InstanceId} for {TenantId} failed", instanceId, tenantId);
                    result["runtimeStatus"] = "Failed";
                    result["output"] = exception.Message;
                }

                result["lastUpdatedTime"] = DateTime.UtcNow;

                // The result is written last: the client takes it as the sign the job is done.
                await results.Add(settings.SyncResultsContainer, File.CreateNew(settings.SyncResultsContainer, id + "-RESULT.JSON", Encoding.UTF8.GetBytes(result.ToString(Formatting.None))));
                // The client does not wait for this answer; it reads the blobs.
                await SignInEndpoints.Json(context, 200, output);
            });
        }

        /// <summary>
        /// A pull needs a signed-in user; a tenant branch only for the user's tenants.
        /// </summary>
        private static async Task<bool> Authorize(HttpContext context, string tenantId)
        {
            var user = context.RequestServices.GetRequiredService<ICurrentUser>() as RequestUser;
            if (user?.Account == null)
            {
                await SignInEndpoints.Unauthorized(context);
                return false;
            }

            bool allowed = string.IsNullOrEmpty(tenantId)
                           || user.Account.TenantId == tenantId
                           || (user.Account.Identities ?? new AccountIdentity[0]).Any(x => x.TenantId == tenantId);
            if (!allowed)
            {
                context.Response.StatusCode = 403;
            }

            return allowed;
        }

        /// <summary>
        /// The pull body: {startDate, completedDate, locationIds, ownerIds}.
        /// </summary>
        public class PullRequest
        {
            public JObject Body { get; private set; }

            public DateTime? StartDate { get; private set; }

            public DateTime? CompletedDate { get; private set; }

            public string[] LocationIds { get; private set; } = new string[0];

            public string[] OwnerIds { get; private set; } = new string[0];

            public DateTime? From => StartDate.HasValue ? StartDate.Value.ToUniversalTime() - ClockSkew : (DateTime?)null;

            public static async Task<PullRequest> Read(HttpRequest request)
            {
                using var reader = new StreamReader(request.Body, Encoding.UTF8);
                string text = await reader.ReadToEndAsync();
                JObject body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                return new PullRequest
                {
                    Body = body,
                    StartDate = body.Value<DateTime?>("startDate"),
                    CompletedDate = body.Value<DateTime?>("completedDate"),
                    LocationIds = body["locationIds"]?.ToObject<string[]>() ?? new string[0],
                    OwnerIds = body["ownerIds"]?.ToObject<string[]>() ?? new string[0]
                };
            }

            /// <summary>
            /// The device's selective options as the body carries them; metadata documents (the
            /// tenants, themes and the like) always come along.
            /// </summary>
            public SelectiveSynchronizationOptions ToOptions()
            {
                var options = new SelectiveSynchronizationOptions { IncludeMetadataDocuments = true };
                if (OwnerIds.Any())
                {
                    options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("ownerId", OwnerIds.ToList()));
                }

                if (LocationIds.Any())
                {
                    options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("locationId", LocationIds.ToList()));
                }

                if (CompletedDate.HasValue)
                {
                    options.DateTimeFieldFilters.Add(new SelectiveSynchronizationParameter("completedDate", new List<object> { CompletedDate.Value }));
                }

                return options;
            }
        }
    }
}
