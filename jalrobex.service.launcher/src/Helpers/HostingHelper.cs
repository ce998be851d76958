using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using jalrobex.ifPOS.v0;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;
using jalrobex.service.launcher.Helpers.Hosting.Wcf.Logging;
using jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono;
using jalrobex.storage.serialization.V0;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace jalrobex.service.launcher.Helpers
{
    public static class HostingHelper
    {
        /// <summary>
        /// Exposes the instance at each URL of the configuration, one ServiceHost per URL (without URLs,
        /// at net.pipe://localhost/{id}): http and https as SOAP, rest as JSON over HTTP, net.tcp and
        /// net.pipe. The "messagesize" (bytes, 0 for unlimited and streamed) and "timeout" (send timeout
        /// in seconds) settings apply to every binding. A URL that can't be hosted is logged and skipped.
        /// </summary>
        public static List<ServiceHost> SetupServiceForObject(PackageConfiguration configuration, object instance, IServiceCollection services)
        {
            var logger = services.BuildServiceProvider().GetRequiredService<ILoggerFactory>().CreateLogger(typeof(HostingHelper).FullName);
            var (contract, service) = GetContract(instance);

            var messageSize = 16777216L;
            if (configuration.Configuration.ContainsKey("messagesize"))
            {
                long.TryParse(configuration.Configuration["messagesize"].ToString(), out messageSize);
            }
            var timeout = 15;
            if (configuration.Configuration.ContainsKey("timeout"))
            {
                int.TryParse(configuration.Configuration["timeout"].ToString(), out timeout);
            }

            var hosts = new List<ServiceHost>();
            var urls = configuration.Url == null || configuration.Url.Length == 0 ? new[] { $"net.pipe://localhost/{configuration.Id}" } : configuration.Url;
            foreach (var url in urls)
            {
                try
                {
                    var binding = CreateBinding(url, messageSize, timeout);
                    if (binding == null)
                    {
                        logger.LogWarning("No endpoint for {0}: the scheme is not supported", url);
                        continue;
                    }
                    var address = new Uri(url.StartsWith("rest://") ? "http://" + url.Substring("rest://".Length) : url);
                    var host = new ServiceHost(service, address);
                    var endpoint = host.AddServiceEndpoint(contract, binding, address);
                    if (binding is WebHttpBinding)
                    {
                        endpoint.Behaviors.Add(new WebHttpBehavior { DefaultOutgoingResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json });
                        endpoint.Behaviors.Add(new RestMessageLogInspector("REST", services));
                    }
                    host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
                    host.Open();
                    hosts.Add(host);
                    logger.LogInformation("Hosting {0} {1} at {2}", contract.Name, configuration.Id, url);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Could not host {0} {1} at {2}", contract.Name, configuration.Id, url);
                }
            }
            return hosts;
        }

        /// <summary>
        /// The service contract and the object that serves it. Under Mono, whose WCF can't dispatch
        /// task-based operations, a v1 IPOS is served through MonoPos, an IDESSCD through MonoDESSCD and an
        /// IMESSCD through MonoMESSCD.
        /// </summary>
        internal static (Type Contract, object Service) GetContract(object instance)
        {
            switch (instance)
            {
                case ifPOS.v1.IPOS pos:
                    return RuntimeHelpers.IsMono ? (typeof(IMonoPos), new MonoPos(pos)) : (typeof(ifPOS.v1.IPOS), instance);
                case IDESSCD sscd:
                    return RuntimeHelpers.IsMono ? (typeof(IMonoDESSCD), new MonoDESSCD(sscd)) : (typeof(IDESSCD), instance);
                case IMESSCD sscd:
                    return RuntimeHelpers.IsMono ? (typeof(IMonoMESSCD), new MonoMESSCD(sscd)) : (typeof(IMESSCD), instance);
                case IPOS _:
                    return (typeof(IPOS), instance);
                case IATSSCD _:
                    return (typeof(IATSSCD), instance);
                default:
                    throw new NotSupportedException($"{instance.GetType()} implements no interface the launcher can host.");
            }
        }

        /// <summary>The binding for the URL's scheme, or null for a scheme that can't be hosted.</summary>
        internal static Binding CreateBinding(string url, long messageSize, int timeout)
        {
            dynamic binding;
            if (url.StartsWith("http://"))
            {
                binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            }
            else if (url.StartsWith("https://"))
            {
                binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
            }
            else if (url.StartsWith("rest://"))
            {
                binding = new WebHttpBinding(WebHttpSecurityMode.None);
            }
            else if (url.StartsWith("net.tcp://"))
            {
                binding = new NetTcpBinding(SecurityMode.None);
            }
            else if (url.StartsWith("net.pipe://"))
            {
                binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            }
            else
            {
                return null;
            }
            // Without a message size the default is to allow infinite messages.
            if (messageSize == 0)
            {
                binding.TransferMode = TransferMode.Streamed;
                binding.MaxReceivedMessageSize = long.MaxValue;
            }
            else
            {
                binding.MaxReceivedMessageSize = messageSize;
            }
            binding.SendTimeout = TimeSpan.FromSeconds(timeout);
            binding.ReceiveTimeout = TimeSpan.FromDays(15);
            return binding;
        }
    }
}
