/*
 * Builds an IDESSCD client for one configuration and blocks until the transport factory has
 * produced it. A single RetryPolicyOptions value and the gRPC channel credentials are prepared
 * first. The switch on UrlType then picks the gRPC, HTTP or SOAP factory. Only the gRPC path uses
 * the credentials and sends a warm-up Echo.
 */
using System;
using jalrobex.ifPOS.v1.de;
using jalrobex.Middleware.Abstractions;
using jalrobex.Middleware.Interface.Client;
using jalrobex.Middleware.Interface.Client.Grpc;
using jalrobex.Middleware.Interface.Client.Http;
using jalrobex.Middleware.Interface.Client.Soap;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.Helpers.Grpc;
using Grpc.Core;

namespace jalrobex.service.launcher.NutShell.Bootstrapping
{
    /// <summary>
    /// Maps the URL type to a transport as MESSCDClientFactory does: "grpc", "rest", and anything
    /// else (including null) to SOAP, with the same retry policy.
    /// </summary>
    public class DESSCDClientFactory : IClientFactory<IDESSCD>
    {
        /// <summary>
        /// Applies only when RetryCount is null; an explicit 0 is passed through unchanged.
        /// </summary>
        private const int DEFAULT_RETRIES = 2;

        public IDESSCD CreateClient(ClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var retryPolicyOptions = new RetryPolicyOptions
            {
                Retries = configuration.RetryCount ?? DEFAULT_RETRIES,
                DelayBetweenRetries = TimeSpan.FromSeconds(5),
                ClientTimeout = configuration.Timeout != default(TimeSpan) ? configuration.Timeout : TimeSpan.FromSeconds(AppDomainSettings.ScuTimeout)
            };

            var credentials = ChannelCredentials.Insecure;
            // The credentials come from AppDomainSettings, so each package domain decides for
            // itself whether gRPC uses SSL.
            if (AppDomainSettings.EnableSSLForGrpc)
            {
                credentials = GrpcHelper.CreateSslCredentials(AppDomainSettings.SSLRootCertificatePath);
            }

            switch (configuration.UrlType)
            {
                case "grpc":
                    // .Result blocks this thread until the factory task ends, and a factory
                    // failure surfaces here wrapped in an AggregateException.
                    var client = GrpcDESSCDFactory.CreateSSCDAsync(new GrpcClientOptions
                    {
                        Url = new Uri(configuration.Url),
                        RetryPolicyOptions = retryPolicyOptions,
                        ChannelCredentials = credentials
                    }).Result;
                    // Warm-up call; an unreachable device still gets its client.
                    try
                    {
                        // Wait blocks too; the catch swallows any failure, including one raised
                        // through the retry policy.
                        client.EchoAsync(new ScuDeEchoRequest
                        {
                            Message = "Hello SCU!"
                        }).Wait();
                    }
                    catch
                    {
                        // IGNORED
                    }
                    return client;
                case "rest":
                    return HttpDESSCDFactory.CreateSSCDAsync(new ClientOptions
                    {
                        Url = new Uri(configuration.Url.Replace("rest://", "http://")),
                        RetryPolicyOptions = retryPolicyOptions
                    }).Result;
                default:
                    // A null or unknown UrlType lands here.
                    return SoapDESSCDFactory.CreateSSCDAsync(new ClientOptions
                    {
                        Url = new Uri(configuration.Url),
                        RetryPolicyOptions = retryPolicyOptions
                    }).Result;
            }
        }
    }
}
