// Stand-in for a jalrobex Montenegrin SCU package: its bootstrapper registers an IMESSCD that answers Echo.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1.me;
using jalrobex.Middleware.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace jalrobex.Middleware.SCU.ME.InMemory
{
    public class ScuBootstrapper : IMiddlewareBootstrapper
    {
        public Guid Id { get; set; }
        public Dictionary<string, object> Configuration { get; set; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IMESSCD>(new InMemoryMESSCD());
        }
    }

    public class InMemoryMESSCD : IMESSCD
    {
        public Task<ScuMeEchoResponse> EchoAsync(ScuMeEchoRequest request) => Task.FromResult(new ScuMeEchoResponse { Message = request.Message });
    }
}
