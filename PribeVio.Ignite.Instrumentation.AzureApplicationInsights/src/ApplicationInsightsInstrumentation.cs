/*
 * Sends events and exceptions to Application Insights through a shared TelemetryClient, and does
 * nothing when the options turn tracking off. The constructor copies the instrumentation key from
 * ApplicationInsightsOptions onto the client. Each track call first stamps the current user's
 * authentication provider id on the client's context so the item carries it. Unless
 * ApplicationOptions.GroupChanges is set, every tracked item is flushed at once; otherwise items
 * wait in the channel until Flush is called.
 */
using PribeVio.Ignite.Instrumentation.AzureApplicationInsights.Extensions;
using Microsoft.ApplicationInsights;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Options;

namespace PribeVio.Ignite.Instrumentation.AzureApplicationInsights
{
    public class ApplicationInsightsInstrumentation : IInstrumentation
    {
        private readonly ApplicationOptions _applicationOptions;
        private readonly ICurrentUser _currentUser;
        private readonly bool _isEnabled;
        private readonly TelemetryClient _telemetryClient;

        public ApplicationInsightsInstrumentation(TelemetryClient telemetryClient, ICurrentUser currentUser, IOptions<ApplicationOptions> applicationOptions, IOptions<ApplicationInsightsOptions> applicationInsightsOptions)
        {
            this._telemetryClient = telemetryClient ?? throw new IgniteException("telemetryClient");
            // The client is registered as a singleton, so this assignment sets the key for every
            // user of that client and replaces the empty key it was built with.
            this._telemetryClient.InstrumentationKey = applicationInsightsOptions.Value.InstrumentationKey;

            this._isEnabled = applicationInsightsOptions.Value.IsEnabled;
            this._currentUser = currentUser ?? throw new IgniteException("currentUser");
            this._applicationOptions = applicationOptions?.Value;
        }

        /// <inheritdoc />
        public void Flush()
        {
            this._telemetryClient.Flush();
        }

        /// <inheritdoc />
        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (!this._isEnabled)
                return;

            // The context belongs to the shared client, so the user id is set again right before
            // each track call to match the current user.
            this._telemetryClient.Context.User.AuthenticatedUserId = this._currentUser.AuthenticationProviderId;
            this._telemetryClient.TrackEvent(eventName, properties, metrics);

            // With GroupChanges false, each event is sent immediately; with it true, sending waits
            // for an explicit Flush.
            if (!this._applicationOptions.GroupChanges)
                Flush();
        }

        /// <inheritdoc />
        public void TrackException(Exception exception, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (!this._isEnabled)
                return;

            this._telemetryClient.Context.User.AuthenticatedUserId = this._currentUser.AuthenticationProviderId;
            this._telemetryClient.TrackException(exception, properties, metrics);

            if (!this._applicationOptions.GroupChanges)
                this.Flush();
        }
    }
}
