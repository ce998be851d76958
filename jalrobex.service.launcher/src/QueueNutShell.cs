/*
 * Hosts a worker, loaded by reflection from a package assembly, as a WCF service for IPOS. Start
 * parses the JSON PackageConfiguration and reads the optional "messagesize" and "timeout" values.
 * It then loads the assembly whose path ends in "<Package>.net40.dll" from the AppDomain's
 * "AssemblyFiles" data and creates the worker type, passing the queue Id and the settings
 * dictionary. Before that, it adds an "OnMessage" callback to the dictionary. With no URLs the
 * service listens on a named pipe built from the Id. Otherwise each URL gets an endpoint whose
 * binding is chosen by its scheme. Setup exceptions only go to telemetry, so Start returns
 * normally even if the host never opened.
 */
using jalrobex.ifPOS.v0;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using storage.Serialization;
using System.ServiceModel.Channels;
using System.Reflection;

namespace jalrobex.service.launcher
{
    public class QueueNutShell: NutShell
    {
        /// <summary>
        /// Static, so all queue shells share one telemetry client.
        /// </summary>
        static TelemetryClient telemetryClient = new TelemetryClient();
        public Guid Id { get; private set; }
        /// <summary>
        /// Holds the raw JSON string as passed to Start, not the parsed object.
        /// </summary>
        public string Configuration { get; private set; }

        public IPOS POS { get; private set; }

        /// <summary>
        /// Replaced on every Start and cleared by Stop.
        /// </summary>
        ServiceHost Host;

        public void Start(string configuration) {
            this.Configuration = configuration;
            var config = JsonConvert.DeserializeObject<PackageConfiguration>(configuration);
            Id = config.Id;
            telemetryClient.TrackTrace(String.Format("Create Queue {0}", Id));
            // Default limit is 16777216 bytes, which is 16 × 1024 × 1024.
            var messageSize = 16777216L;
            if (config.Configuration.ContainsKey("messagesize")) {
                // TryParse sets its output to 0 on failure, so an unparsable value such as "abc"
                // becomes 0 and later selects streamed, unlimited messages.
                long.TryParse(config.Configuration["messagesize"].ToString(), out messageSize);
            }

            var timeout = 15;// seconds
            if (config.Configuration.ContainsKey("timeout"))
            {
                // An unparsable value likewise becomes 0, which gives a zero send timeout below.
                int.TryParse(config.Configuration["timeout"].ToString(), out timeout);
            }

            if (Host != null)
            {
                Host.Close();
            }

            try
            {
                // If no string array is stored under "AssemblyFiles", the as-cast yields null and
                // the FirstOrDefault call below throws; the catch block then reports it.
                var assemblyFiles = AppDomain.CurrentDomain.GetData("AssemblyFiles") as string[];
                // Matching is by path suffix and the first match wins; Package "A.B" matches any
                // path ending in "A.B.net40.dll".
                var assembly = Assembly.LoadFile(assemblyFiles.FirstOrDefault((a) =>
                    a.EndsWith(String.Format("{0}.net40.dll", config.Package))
                ));
                // The type name is fixed here, whereas SSCDNutShell looks up a type named after
                // the package.
                var q = assembly.GetType("jalrobex.service.worker");

                // The worker finds this delegate in its settings dictionary; calling it passes
                // strings to this shell's OnMessage.
                config.Configuration.Add("OnMessage", (Action<string>)delegate(string message)
                {
                    this.OnMessage(message);
                });


                // Activator chooses the constructor by argument types, so the worker needs one
                // that takes the Guid followed by the dictionary.
                POS = (IPOS)Activator.CreateInstance(q, new object[] { config.Id, config.Configuration });

                // A missing or empty URL list falls back to a single local named-pipe endpoint.
                if (config.Url == null || config.Url.Length == 0)
                {

                    var url = String.Format("net.pipe://localhost/{0}", config.Id);
                    Host = new ServiceHost(POS, new Uri[] { new Uri(url) });
                    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    // if we have an empty message size the default behavior is to allow inifinite messages
                    if (messageSize == 0)
                    {
                        binding.TransferMode = TransferMode.Streamed;
                        binding.MaxReceivedMessageSize = Int64.MaxValue;
                    }
                    else
                    {
                        binding.MaxReceivedMessageSize = messageSize;
                    }
                    // SendTimeout uses the configured seconds (default 15). ReceiveTimeout is
                    // fixed at 15 days (the first TimeSpan argument is days), so idle connections
                    // are kept that long.
                    binding.SendTimeout = new TimeSpan(0, 0, timeout);
                    binding.ReceiveTimeout = new TimeSpan(15, 0, 0, 0, 0);
                    Host.AddServiceEndpoint(typeof(IPOS), binding, url);
                }
                else
                {
                    // Every URL becomes a base address, including ones with unsupported schemes.
                    // WCF rejects two base addresses with the same scheme, so two http URLs make
                    // the constructor throw into the catch block.
                    var urls = config.Url.Select(u => new Uri(u));
                    var baseAddresses = new List<Uri>(urls);
                    Host = new ServiceHost(POS, baseAddresses.ToArray());
                    foreach (var url in config.Url)
                    {
                        // Prefix checks are case-sensitive. Each branch applies the same size and
                        // timeout rules as the pipe default and differs only in binding type and
                        // security mode.
                        if (url.StartsWith("http://"))
                        {
                            telemetryClient.TrackTrace(String.Format("Adding Endpoint {0}", url));
                            var binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
                            if (messageSize == 0)
                            {
                                binding.TransferMode = TransferMode.Streamed;
                                binding.MaxReceivedMessageSize = Int64.MaxValue;
                            }
                            else
                            {
                                binding.MaxReceivedMessageSize = messageSize;
                            }
                            binding.SendTimeout = new TimeSpan(0, 0, timeout);
                            binding.ReceiveTimeout = new TimeSpan(15, 0, 0, 0, 0);
                            Host.AddServiceEndpoint(typeof(IPOS), binding, url);
                        }
                        else if (url.StartsWith("https://"))
                        {
                            telemetryClient.TrackTrace(String.Format("Adding Endpoint {0}", url));
                            // Transport security makes the endpoint serve over HTTPS.
                            var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                            if (messageSize == 0)
                            {
                                binding.TransferMode = TransferMode.Streamed;
                                binding.MaxReceivedMessageSize = Int64.MaxValue;
                            }
                            else
                            {
                                binding.MaxReceivedMessageSize = messageSize;
                            }
                            binding.SendTimeout = new TimeSpan(0, 0, timeout);
                            binding.ReceiveTimeout = new TimeSpan(15, 0, 0, 0, 0);
                            Host.AddServiceEndpoint(typeof(IPOS), binding, url);
                        }
                        else if (url.StartsWith("net.tcp://"))
                        {
                            telemetryClient.TrackTrace(String.Format("Adding Endpoint {0}", url));
                            var binding = new NetTcpBinding(SecurityMode.None);
                            if (messageSize == 0)
                            {
                                binding.TransferMode = TransferMode.Streamed;
                                binding.MaxReceivedMessageSize = Int64.MaxValue;
                            }
                            else
                            {
                                binding.MaxReceivedMessageSize = messageSize;
                            }
                            binding.SendTimeout = new TimeSpan(0, 0, timeout);
                            binding.ReceiveTimeout = new TimeSpan(15, 0, 0, 0, 0);
                            Host.AddServiceEndpoint(typeof(IPOS), binding, url);
                        }
                        else if (url.StartsWith("net.pipe://"))
                        {
                            telemetryClient.TrackTrace(String.Format("Adding Endpoint {0}", url));
                            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                            if (messageSize == 0)
                            {
                                binding.TransferMode = TransferMode.Streamed;
                                binding.MaxReceivedMessageSize = Int64.MaxValue;
                            }
                            else
                            {
                                binding.MaxReceivedMessageSize = messageSize;
                            }
                            binding.SendTimeout = new TimeSpan(0, 0, timeout);
                            binding.ReceiveTimeout = new TimeSpan(15, 0, 0, 0, 0);
                            Host.AddServiceEndpoint(typeof(IPOS), binding, url);
                        }
                        else
                        {
                            // A URL with any other scheme gets no endpoint but stays among the
                            // base addresses.
                            telemetryClient.TrackTrace("No Endpoit provided by configuration");
                        }

                    }
                }

                // A ServiceHost built around an existing object requires
                // InstanceContextMode.Single, so any other mode set on the worker type is
                // overridden before opening.
                var stBehavior = Host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                if (stBehavior != null)
                    stBehavior.InstanceContextMode =
                        InstanceContextMode.Single;

                // If Open fails, the exception is only logged and Host keeps the unopened
                // instance.
                Host.Open();

            }
            catch (Exception exception)
            {
                telemetryClient.TrackException(exception);
            }
        }

        public void Stop()
        {
            // Does nothing when no host exists. Clearing the field lets the next Start build a new
            // host.
            if (Host != null)
            {
                Host.Close();
                Host = null;
            }
        }
    }
}
