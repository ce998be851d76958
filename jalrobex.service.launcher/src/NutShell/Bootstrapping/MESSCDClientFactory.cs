/*
 * Builds an IMESSCD client for a configured URL, choosing gRPC, REST or SOAP transport from the
 * configuration's UrlType. All transports share one retry policy. Only gRPC also gets channel
 * credentials, which switch to SSL when AppDomainSettings holds all three certificate paths. Each
 * factory call is async and is waited on synchronously, so failures surface as AggregateException.
 */
using System;
using jalrobex.ifPOS.v1.me;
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
    public class MESSCDClientFactory : IClientFactory<IMESSCD>
    {
        private const int DEFAULT_RETRIES = 2;

        public IMESSCD CreateClient(ClientConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Retries default to 2, with 5 seconds between them. A zero Timeout falls back to
            // ScuTimeout seconds; for example, ScuTimeout 60 gives one minute.
            var retryPolicyOptions = new RetryPolicyOptions
            {
                Retries = configuration.RetryCount ?? DEFAULT_RETRIES,
                DelayBetweenRetries = TimeSpan.FromSeconds(5),
                ClientTimeout = configuration.Timeout != default(TimeSpan) ? configuration.Timeout : TimeSpan.FromSeconds(AppDomainSettings.ScuTimeout)
            };
            
            var credentials = ChannelCredentials.Insecure;
            if (AppDomainSettings.EnableSSLForGrpc)
            {
                credentials = GrpcHelper.CreateSslCredentials(AppDomainSettings.SSLRootCertificatePath);
            }

            switch (configuration.UrlType)
            {
                case "grpc":
                    var client = GrpcMESSCDFactory.CreateSSCDAsync(new GrpcClientOptions
                    {
                        Url = new Uri(configuration.Url),
                        RetryPolicyOptions = retryPolicyOptions,
                        ChannelCredentials = credentials
                    }).Result;
                    // A single echo request is sent after creation. Any error from it is
                    // swallowed, so an unreachable gRPC server still yields a client.
                    try
                    {
                        client.EchoAsync(new ScuMeEchoRequest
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
                    return HttpMESSCDFactory.CreateSSCDAsync(new ClientOptions
                    {
                        Url = new Uri(configuration.Url.Replace("rest://", "http://")),
                        RetryPolicyOptions = retryPolicyOptions
                    }).Result;
                // Any other UrlType, including null, is treated as SOAP, and the URL is used
                // unchanged.
                default:
                    return SoapMESSCDFactory.CreateSSCDAsync(new ClientOptions
                    {
                        Url = new Uri(configuration.Url),
                        RetryPolicyOptions = retryPolicyOptions
                    }).Result;
            }
        }
    }
}
