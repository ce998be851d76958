// Stand-in for a jalrobex helper package: its IHelper logs each lifecycle call and message and, at StartEnd, echoes the queue at "posurl" (rest:// for REST, else SOAP); below 1.3.1 its type named like the package reports them as telemetry.
using System;
using System.Collections.Generic;
using jalrobex.ifPOS.v1;
using jalrobex.Middleware.Abstractions;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// The namespace holds the type named like the package, which a helper below 1.3.1 is created by.
namespace jalrobex.Middleware.Helper
{
    public class HelperBootstrapper : IMiddlewareBootstrapper
    {
        public Guid Id { get; set; }
        public Dictionary<string, object> Configuration { get; set; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IHelper>(provider => new LogHelper(Configuration, provider.GetRequiredService<IClientFactory<IPOS>>(), provider.GetRequiredService<ILogger<LogHelper>>()));
        }
    }

    public class LogHelper : IHelper
    {
        private readonly Dictionary<string, object> _configuration;
        private readonly IClientFactory<IPOS> _posClientFactory;
        private readonly ILogger<LogHelper> _logger;

        public LogHelper(Dictionary<string, object> configuration, IClientFactory<IPOS> posClientFactory, ILogger<LogHelper> logger)
        {
            _configuration = configuration;
            _posClientFactory = posClientFactory;
            _logger = logger;
        }

        public void StartBegin() => _logger.LogInformation("Helper StartBegin");

        public void StartEnd()
        {
            _logger.LogInformation("Helper StartEnd");
            if (!_configuration.TryGetValue("posurl", out var url))
            {
                return;
            }
            try
            {
                var pos = _posClientFactory.CreateClient(new ClientConfiguration { Url = url.ToString(), UrlType = url.ToString().StartsWith("rest://") ? "rest" : "soap" });
                var echo = pos.EchoAsync(new EchoRequest { Message = "Hello queue!" }).Result;
                _logger.LogInformation("Helper echo answered by the queue at {0}: {1}", url, echo.Message);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Helper echo of the queue at {0} failed", url);
            }
        }

        public void StopBegin() => _logger.LogInformation("Helper StopBegin");

        public void StopEnd() => _logger.LogInformation("Helper StopEnd");

        public void Message(string jsonMessage) => _logger.LogInformation("Helper message: {0}", jsonMessage);
    }

    /// <summary>A helper below 1.3.1: each lifecycle call and message is tracked as a trace.</summary>
    public class Log : baseHelper
    {
        private readonly TelemetryClient _telemetryClient = new TelemetryClient(TelemetryConfiguration.Active);

        public override void Init(Dictionary<string, object> configuration) => _telemetryClient.TrackTrace("Helper Init");

        public override void StartBegin() => _telemetryClient.TrackTrace("Helper StartBegin");

        public override void StartEnd() => _telemetryClient.TrackTrace("Helper StartEnd");

        public override void StopBegin() => _telemetryClient.TrackTrace("Helper StopBegin");

        public override void StopEnd() => _telemetryClient.TrackTrace("Helper StopEnd");

        public override void Message(string jsonMessage) => _telemetryClient.TrackTrace("Helper message: " + jsonMessage);
    }
}
