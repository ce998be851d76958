// Stand-in for a jalrobex German SCU package's bootstrapper: registers the in-memory signature device.
using System;
using System.Collections.Generic;
using jalrobex.ifPOS.v1.de;
using jalrobex.Middleware.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace jalrobex.Middleware.SCU.DE.InMemory
{
    public class ScuBootstrapper : IMiddlewareBootstrapper
    {
        public Guid Id { get; set; }
        public Dictionary<string, object> Configuration { get; set; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDESSCD>(new InMemoryDESSCD());
        }
    }
}
