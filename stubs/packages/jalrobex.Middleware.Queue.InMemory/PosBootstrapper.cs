// Stand-in for a jalrobex middleware queue package's bootstrapper: registers the in-memory queue with the DE SCU client factory the launcher hands in.
using System;
using System.Collections.Generic;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.Middleware.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace jalrobex.Middleware.Queue.InMemory
{
    public class PosBootstrapper : IMiddlewareBootstrapper
    {
        public Guid Id { get; set; }
        public Dictionary<string, object> Configuration { get; set; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IPOS>(provider => new Queue(Id, Configuration, provider.GetService<IClientFactory<IDESSCD>>()));
        }
    }
}
