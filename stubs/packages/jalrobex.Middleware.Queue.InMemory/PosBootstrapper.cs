// Stand-in for a jalrobex middleware queue package's bootstrapper: registers the in-memory queue with the DE SCU client factory the launcher hands in (1.3.1 on), or creates it (1.3.0).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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

        /// <summary>The queue of a 1.3.0 package, without client factories.</summary>
        public Task<IPOS> CreatePosInstanceAsync(Guid id, Dictionary<string, object> configuration) => Task.FromResult<IPOS>(new Queue(id, configuration));
    }
}
