// Stand-in for a jalrobex helper package: its IHelper logs each lifecycle call and message and, at StartEnd, echoes the queue at "posurl" (rest:// for REST, else SOAP).
using System;
using System.Collections.Generic;
using jalrobex.ifPOS.v1;
using jalrobex.Middleware.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace jalrobex.Middleware.Helper.Log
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
}
