// Stand-in for the maker's jalrobex.Middleware.Abstractions bootstrapper contract (no registry serves it): the members this project calls.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace jalrobex.Middleware.Abstractions
{
    /// <summary>Entry point of a current (1.3.1 or later) package: registers its queue, SCU or helper.</summary>
    public interface IMiddlewareBootstrapper
    {
        Guid Id { get; set; }
        Dictionary<string, object> Configuration { get; set; }
        void ConfigureServices(IServiceCollection services);
    }
}
