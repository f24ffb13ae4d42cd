/*
 * Talks to a remote SignalR synchronization hub for the client. Every public method except
 * CloseConnection first awaits StartHubConnection, which builds and starts a connection when the
 * shared one is missing or not connected, then invokes a named hub method. Most calls pick a
 * method name ending in Global when tenantId is null or empty, and otherwise send the tenant id as
 * the first argument. The two diff methods read a server stream of message batches to its end and
 * convert each message to a domain object; GetServerBranch converts its reply the same way.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client.Messages;

namespace PribeVio.Ignite.Synchronization.Client;

public class SynchronizationHubClient : ISynchronizationHubClient
{
    /// <summary>
    /// Static, so one connection is shared by every instance in the process; StartHubConnection
    /// replaces it whenever it is not in the Connected state.
    /// </summary>
    private static HubConnection? _hubConnection;
    private readonly ICurrentUser _currentUser;
    private readonly SynchronizationOptions _synchronizationOptions;

    /// <summary>
    /// Throws IgniteException naming the argument when options, its Value, or currentUser is null.
    /// </summary>
    public SynchronizationHubClient(ICurrentUser currentUser, IOptions<SynchronizationOptions> options)
    {
        _ = options ?? throw new IgniteException("options");

        _synchronizationOptions = options.Value ?? throw new IgniteException("options");
        _currentUser = currentUser ?? throw new IgniteException("currentUser");
    }

    public async Task CloseConnection()
    {
        // Stops only a connection that is Connected; a null field or one that is connecting or
        // reconnecting is left alone. A stop ends without an error, so the Closed handler added in
        // StartHubConnection does not restart it.
        if (_hubConnection?.State == HubConnectionState.Connected)
            await _hubConnection.StopAsync();
    }

    public async Task<object> Download(string tenantId, string id)
    {
        await StartHubConnection();

        dynamic document;
        // A null or empty tenant selects the global hub method, which takes no tenant argument;
        // the reply is read as an ExpandoObject and returned as object.
        if (String.IsNullOrEmpty(tenantId))
            document = await _hubConnection!.InvokeAsync<ExpandoObject>("DownloadGlobal", id);
        else document = await _hubConnection!.InvokeAsync<ExpandoObject>("Download", tenantId, id);

        return document;
    }

    public async Task<IdContentsEntry[]> Download(string tenantId, params string[] ids)
    {
        await StartHubConnection();

        IdContentsEntry[] documents;
        // Casting ids to object sends the whole array as one hub argument; without it the array
        // would fill the params object list and each id would become a separate argument.
        if (String.IsNullOrEmpty(tenantId))
            documents = await _hubConnection!.InvokeAsync<IdContentsEntry[]>("DownloadMultipleGlobal", (object)ids);
        else documents = await _hubConnection!.InvokeAsync<IdContentsEntry[]>("DownloadMultiple", tenantId, (object)ids);

        return documents;
    }

    public async Task<FirstSyncMetadata?> FirstSync(string tenantId)
    {
        await StartHubConnection();

        // The tenant id is sent as given, with no global variant, and the result type allows null.
        return await _hubConnection!.InvokeAsync<FirstSyncMetadata?>("FirstSync", tenantId);
    }

    public async Task<ServerBranch> GetServerBranch(string tenantId)
    {
        await StartHubConnection();

        // The reply is read as ServerBranchOutputMessage so its JSON id maps, then converted with
        // the tenant id supplied here, since the conversion takes the tenant from its argument.
        var serverBranchMessage = await _hubConnection!.InvokeAsync<ServerBranchOutputMessage>("GetServerBranch", tenantId);

        return serverBranchMessage.ToServerBranch(tenantId);
    }

    public async Task Initialize(string tenantId)
    {
        await StartHubConnection();

        // A null or empty tenant calls InitializeGlobal with no arguments.
        if (String.IsNullOrEmpty(tenantId))
            await _hubConnection!.InvokeAsync("InitializeGlobal");
        else await _hubConnection!.InvokeAsync("Initialize", tenantId);
    }

    public async Task<ChangeProjection[]> ProjectedServerDiff(string tenantId, string serverChangeId)
    {
        await StartHubConnection();

        var cts = new CancellationTokenSource();
        ChannelReader<ChangeProjectionOutputMessage[]> channel;
        // Here the non-empty tenant is tested first; a null or empty tenant still selects the
        // global stream.
        if (!String.IsNullOrEmpty(tenantId))
            channel = await _hubConnection!.StreamAsChannelAsync<ChangeProjectionOutputMessage[]>("ProjectedServerDiffStream", tenantId, serverChangeId, cts.Token);
        else channel = await _hubConnection!.StreamAsChannelAsync<ChangeProjectionOutputMessage[]>("ProjectedServerDiffGlobalStream", serverChangeId, cts.Token);

        var changes = new List<ChangeProjection>();

        // WaitToReadAsync turns false once the server completes the stream, and the inner loop
        // drains every batch already buffered. For example, batches of 3 and 2 projections give an
        // array of 5 in arrival order.
        while (await channel.WaitToReadAsync())
            while (channel.TryRead(out var result))
            {
                changes.AddRange(result.Select(x => x.ToChange()));
            }

        return changes.ToArray();
    }

    /// <summary>
    /// document is dynamic and is cast to ExpandoObject before sending, so at runtime it must be an
    /// ExpandoObject or the cast throws. setRemove is sent only to the tenant method; the global
    /// call omits it.
    /// </summary>
    public async Task<bool> Publish(string tenantId, string id, dynamic document, bool setRemove = false)
    {
        var result = false;

        await StartHubConnection();

        if (String.IsNullOrEmpty(tenantId))
            result = await _hubConnection!.InvokeAsync<bool>("PublishGlobal", id, (ExpandoObject)document);
        else result = await _hubConnection!.InvokeAsync<bool>("PublishSelectiveSync", tenantId, id, (ExpandoObject)document, setRemove);

        return result;
    }

    public async Task<bool> PublishChange(string tenantId, Change change)
    {
        await StartHubConnection();
        var result = false;
        var allAccepted = true;
        // Sends the change in pieces of 100; true is returned only if every piece was accepted, and
        // with no pieces the result stays false.
        foreach (var splittedChange in change.Split(100))
        {
            // Each piece is wrapped in ChangeOutputMessage so it is sent with that type's JSON
            // names; the tenant method gets the tenant as a separate argument.
            var messageOutputMessage = new ChangeOutputMessage(splittedChange);
            if (String.IsNullOrEmpty(tenantId))
                result = await _hubConnection!.InvokeAsync<bool>("PublishGlobalChange", messageOutputMessage);
            else result = await _hubConnection!.InvokeAsync<bool>("PublishChange", tenantId, messageOutputMessage);
            allAccepted &= result;
        }

        return result && allAccepted;
    }

    public async Task<bool> PublishMetricsDocument(string tenantId, string id, IMetric metricsDocument)
    {
        var result = false;

        await StartHubConnection();

        // Metrics are only sent for a tenant; with a null or empty tenant nothing is invoked and
        // false is returned.
        if (!String.IsNullOrEmpty(tenantId))
            result = await _hubConnection!.InvokeAsync<bool>("PublishMetricsDocument", tenantId, id, metricsDocument);

        return result;
    }

    public async Task<Change[]> ServerDiff(string tenantId, string serverChangeId, SelectiveSynchronizationOptions? selectiveSynchronizationOptions = null)
    {
        await StartHubConnection();

        var cts = new CancellationTokenSource();
        ChannelReader<ChangeOutputMessage[]> channel;
        // selectiveSynchronizationOptions is forwarded as is, null included.
        if (!String.IsNullOrEmpty(tenantId))
            channel = await _hubConnection!.StreamAsChannelAsync<ChangeOutputMessage[]>("SelectiveServerDiffStream", tenantId, serverChangeId, selectiveSynchronizationOptions, cts.Token);
        else channel = await _hubConnection!.StreamAsChannelAsync<ChangeOutputMessage[]>("SelectiveServerDiffGlobalStream", serverChangeId, selectiveSynchronizationOptions, cts.Token);

        var changes = new List<Change>();

        while (await channel.WaitToReadAsync())
            while (channel.TryRead(out var result))
                changes.AddRange(result.Select(x => x.ToChange(tenantId)));

        return changes.ToArray();
    }

    /// <summary>
    /// Not part of ISynchronizationHubClient, so callers need the concrete type to reach it.
    /// </summary>
    public async Task UpdateMetadata(string tenantId, string serverChangeId)
    {
        await StartHubConnection();

        if (String.IsNullOrEmpty(tenantId))
            await _hubConnection!.InvokeAsync("UpdateMetadataGlobal", serverChangeId);
        else await _hubConnection!.InvokeAsync("UpdateMetadata", tenantId, serverChangeId);
    }

    private async Task StartHubConnection()
    {
        // Null, Connecting, Reconnecting and Disconnected all pass this test, so any of them leads
        // to a new connection replacing the one in the static field.
        if (_hubConnection?.State != HubConnectionState.Connected)
        {
            _hubConnection = new HubConnectionBuilder()
                .WithUrl(_currentUser.IsGovUser ? _synchronizationOptions.RemoteGovSynchronizationURL : _synchronizationOptions.RemoteSynchronizationURL)
                .WithAutomaticReconnect()
                .AddNewtonsoftJsonProtocol()
                .Build();
            // Timeouts come straight from options: HandshakeTimeoutInSeconds 15 gives 15 seconds,
            // ServerTimeoutInMinutes 2 gives two minutes, and an unset value gives zero.
            _hubConnection.HandshakeTimeout = TimeSpan.FromSeconds(_synchronizationOptions.HandshakeTimeoutInSeconds);
            _hubConnection.ServerTimeout = TimeSpan.FromMinutes(_synchronizationOptions.ServerTimeoutInMinutes);
            // Restarts only when the connection closed with an error; a null error means a normal
            // stop. The handler reads the static field when it runs, so it starts whatever
            // connection the field holds at that moment.
            _hubConnection.Closed += async (error) =>
            {
                if (error != null) await _hubConnection.StartAsync();
            };

            await _hubConnection.StartAsync();
        }
    }
}
