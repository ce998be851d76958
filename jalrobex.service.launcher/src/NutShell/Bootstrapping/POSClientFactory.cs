/*
 * Builds an IPOS client from a ClientConfiguration by choosing a transport factory from the URL
 * type. Each async factory call is blocked on with .Result, so a failure surfaces wrapped in an
 * AggregateException rather than as the original exception.
 */
using System;
using jalrobex.ifPOS.v1;
using jalrobex.Middleware.Abstractions;
using jalrobex.Middleware.Interface.Client;
using jalrobex.Middleware.Interface.Client.Grpc;
using jalrobex.Middleware.Interface.Client.Http;
using jalrobex.Middleware.Interface.Client.Soap;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono;

namespace jalrobex.service.launcher.NutShell.Bootstrapping
{
    /// <summary>
    /// Uses the same URL-type dispatch as the device factory, but with the default retry policy, no
    /// SSL credentials and no warm-up call.
    /// </summary>
    public class POSClientFactory : IClientFactory<IPOS>
    {
        public IPOS CreateClient(ClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Matching is case-sensitive, so "GRPC" or "Rest" fall through to the SOAP branch.
            switch (configuration.UrlType)
            {
                case "grpc":
                    // new Uri throws on a null or malformed Url before any factory is reached.
                    return GrpcPosFactory.CreatePosAsync(new GrpcClientOptions
                    {
                        Url = new Uri(configuration.Url),
                        RetryPolicyOptions = RetryPolicyOptions.Default
                    }).Result;
                case "rest":
                    var httpUrl = configuration.Url.Replace("rest://", "http://");
                    // Mono gets its own HTTP factory; other runtimes use HttpPosFactory.
                    if (RuntimeHelpers.IsMono)
                    {
                        return MonoHttpPosFactory.CreatePosAsync(new HttpPosClientOptions
                        {
                            Url = new Uri(httpUrl),
                            RetryPolicyOptions = RetryPolicyOptions.Default
                        }).Result;                        
                    }
                   
                    return HttpPosFactory.CreatePosAsync(new HttpPosClientOptions
                    {
                        Url = new Uri(httpUrl),
                        RetryPolicyOptions = RetryPolicyOptions.Default
                    }).Result;
                // Any unrecognised URL type, including null, is treated as SOAP.
                default:
                    // The Url is passed through unchanged here, so it must already carry a scheme
                    // that Uri accepts.
                    return SoapPosFactory.CreatePosAsync(new ClientOptions
                    {
                        Url = new Uri(configuration.Url),
                        RetryPolicyOptions = RetryPolicyOptions.Default
                    }).Result;
            }
        }
    }
}
