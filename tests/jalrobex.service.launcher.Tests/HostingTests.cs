/*
 * Tests HostingHelper: which WCF binding each URL scheme gets, hosting an in-memory Queue at a
 * rest URL and calling Echo through MonoHttpPos, and that each REST call produces one request
 * telemetry item. The hosting tests each listen on their own port and close every host in finally,
 * so the ports are freed even when an assertion fails. RecordingChannel takes the place of a
 * telemetry channel and keeps what it is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using jalrobex.Middleware.Queue.InMemory;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono;
using jalrobex.storage.serialization.V0;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace jalrobex.service.launcher.Tests
{
    public class HostingTests
    {
        [Fact]
        public void EachUrlSchemeGetsItsBinding()
        {
            // http gets no security and https gets transport security; an unknown scheme such as
            // ftp gives null rather than throwing.
            Assert.Equal(BasicHttpSecurityMode.None, Assert.IsType<BasicHttpBinding>(HostingHelper.CreateBinding("http://localhost/q", 100, 15)).Security.Mode);
            Assert.Equal(BasicHttpSecurityMode.Transport, Assert.IsType<BasicHttpBinding>(HostingHelper.CreateBinding("https://localhost/q", 100, 15)).Security.Mode);
            Assert.IsType<WebHttpBinding>(HostingHelper.CreateBinding("rest://localhost/q", 100, 15));
            Assert.IsType<NetTcpBinding>(HostingHelper.CreateBinding("net.tcp://localhost/q", 100, 15));
            Assert.IsType<NetNamedPipeBinding>(HostingHelper.CreateBinding("net.pipe://localhost/q", 100, 15));
            Assert.Null(HostingHelper.CreateBinding("ftp://localhost/q", 100, 15));

            // A maximum message size of 0 is expected to switch to streamed transfer with a
            // long.MaxValue size limit; the third argument becomes the send timeout in seconds.
            var unlimited = (BasicHttpBinding)HostingHelper.CreateBinding("http://localhost/q", 0, 30);
            Assert.Equal(TransferMode.Streamed, unlimited.TransferMode);
            Assert.Equal(long.MaxValue, unlimited.MaxReceivedMessageSize);
            Assert.Equal(TimeSpan.FromSeconds(30), unlimited.SendTimeout);
        }

        [Fact]
        public async Task AQueueIsHostedThroughMonoPosAndAUrlThatCantBeHostedIsSkipped()
        {
            var configuration = new PackageConfiguration { Id = Guid.NewGuid(), Url = new[] { "ftp://localhost:18413/queue", "rest://localhost:18413/queue" } };
            // The ftp URL gets no binding and is skipped, so only the rest URL yields a host, and
            // its first endpoint uses the IMonoPos contract.
            var hosts = HostingHelper.SetupServiceForObject(configuration, new Queue(configuration.Id, new Dictionary<string, object>()), new ServiceCollection().AddLogging());
            try
            {
                Assert.Equal(typeof(IMonoPos), Assert.Single(hosts).Description.Endpoints[0].Contract.ContractType);
                // The client reaches the rest endpoint with plain http on the same port and path.
                var pos = new MonoHttpPos(new Middleware.Interface.Client.Http.HttpPosClientOptions { Url = new Uri("http://localhost:18413/queue") });
                Assert.Equal("Hello", (await pos.EchoAsync(new ifPOS.v1.EchoRequest { Message = "Hello" })).Message);
            }
            finally
            {
                hosts.ForEach(host => host.Close());
            }
        }

        [Fact]
        public async Task EachRestCallIsTrackedOnce()
        {
            var channel = new RecordingChannel();
            // The telemetry configuration is registered as options whose channel is the recording
            // channel, so tracked requests land in channel.Items.
            var services = new ServiceCollection().AddLogging().AddSingleton(Options.Create(new TelemetryConfiguration("key", channel)));
            var configuration = new PackageConfiguration { Id = Guid.NewGuid(), Url = new[] { "rest://localhost:18414/queue" } };
            var hosts = HostingHelper.SetupServiceForObject(configuration, new Queue(configuration.Id, new Dictionary<string, object>()), services);
            try
            {
                var pos = new MonoHttpPos(new Middleware.Interface.Client.Http.HttpPosClientOptions { Url = new Uri("http://localhost:18414/queue") });
                await pos.EchoAsync(new ifPOS.v1.EchoRequest { Message = "Hello" });
                // Single fails if the call is tracked twice or not at all.
                Assert.Single(channel.Items.OfType<RequestTelemetry>());
            }
            finally
            {
                hosts.ForEach(host => host.Close());
            }
        }
    }

    /// <summary>Keeps what reaches the telemetry channel.</summary>
    internal class RecordingChannel : ITelemetryChannel
    {
        public List<ITelemetry> Items { get; } = new List<ITelemetry>();
        public bool? DeveloperMode { get; set; }
        public string EndpointAddress { get; set; }
        /// <summary>
        /// Send locks Items so sends from different threads do not corrupt the list; the test reads
        /// Items without the lock once the call has returned.
        /// </summary>
        public void Send(ITelemetry item) { lock (Items) { Items.Add(item); } }
        /// <summary>
        /// Nothing is sent anywhere; items stay in memory only.
        /// </summary>
        public void Flush() { }
        public void Dispose() { }
    }
}
