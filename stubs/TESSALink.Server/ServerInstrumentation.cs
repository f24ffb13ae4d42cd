// Part of the stand-in for the app's backend: telemetry goes to the server's log.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using PribeVio.Ignite;

namespace TESSALink.Server
{
    public class ServerInstrumentation : IInstrumentation
    {
        private readonly ILogger<ServerInstrumentation> _logger;

        public ServerInstrumentation(ILogger<ServerInstrumentation> logger)
        {
            _logger = logger;
        }

        public void Flush()
        {
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            _logger.LogInformation("{Event} {Properties}", eventName, properties == null ? "" : string.Join(", ", properties.Select(x => x.Key + "=" + x.Value)));
        }

        public void TrackException(Exception exception, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            _logger.LogError(exception, "{Properties}", properties == null ? "" : string.Join(", ", properties.Select(x => x.Key + "=" + x.Value)));
        }
    }
}
