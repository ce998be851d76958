// Stand-in for the maker's jalrobex.Middleware.Abstractions client factory contract (no registry serves it): the members this project calls.
using System;

namespace jalrobex.Middleware.Abstractions
{
    /// <summary>Handed to packages so that they reach another component by its URL.</summary>
    public interface IClientFactory<T>
    {
        T CreateClient(ClientConfiguration configuration);
    }

    public class ClientConfiguration
    {
        public string Url { get; set; }
        /// <summary>"grpc", "rest" or anything else for SOAP.</summary>
        public string UrlType { get; set; }
        public int? RetryCount { get; set; }
        public TimeSpan Timeout { get; set; }
    }
}
