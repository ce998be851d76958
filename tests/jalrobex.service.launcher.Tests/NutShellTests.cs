/*
 * Runs the launcher's nut shells inside the test process and calls what they host over REST or
 * SOAP on fixed localhost ports. Before each shell starts, SetDomainData fills the current
 * AppDomain's data slots the way ftService fills a package's domain. The helper tests read the
 * helper's lines back from the log file named in those slots, using HelperCalls. The
 * DESSCDClientFactory tests cover three things: choosing the transport by UrlType, the ScuTimeout
 * slot, and the spacing of retries. MessageTests instead starts the packaged launcher as its own
 * process and waits for a signed receipt to appear in the helper's output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using jalrobex.ifPOS.v0;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.Middleware.Abstractions;
using jalrobex.Middleware.Interface.Client.Http;
using jalrobex.Middleware.Queue.InMemory;
using jalrobex.Middleware.SCU.DE.InMemory;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono;
using jalrobex.service.launcher.NutShell;
using jalrobex.service.launcher.NutShell.Bootstrapping;
using jalrobex.storage.serialization.V0;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Xunit;

namespace jalrobex.service.launcher.Tests
{
    /// <summary>
    /// xUnit runs the tests of every class in this collection one after another, so no other test
    /// overwrites the process-wide AppDomain slots while one test is using them.
    /// </summary>
    [Collection("AppDomain data")]
    public class NutShellTests
    {
        [Fact]
        public async Task AnScuHostedBySSCDNutShellAnswersThroughDESSCDClientFactory()
        {
            // The slots are set before the shell starts, as a package's own domain would already
            // hold them.
            SetDomainData("jalrobex.Middleware.SCU.DE.InMemory");
            var nutShell = new SSCDNutShell();
            nutShell.Start(new PackageConfiguration { Id = Guid.NewGuid(), Package = "jalrobex.Middleware.SCU.DE.InMemory", Version = "1.3.5", Url = new[] { "rest://localhost:18510/scu" } });
            try
            {
                // UrlType "rest" selects the REST client. Without it, an http URL gets SOAP, as
                // TheUrlTypePicksTheTransport shows.
                var scu = new DESSCDClientFactory().CreateClient(new ClientConfiguration { Url = "rest://127.0.0.1:18510/scu", UrlType = "rest" });
                // The client is registered before any transaction call, and all three calls use
                // the same ClientId.
                await scu.RegisterClientIdAsync(new RegisterClientIdRequest { ClientId = "POS-1" });
                var start = await scu.StartTransactionAsync(new StartTransactionRequest { ClientId = "POS-1", ProcessType = "Kassenbeleg-V1" });
                // Finishing passes back start's TransactionNumber, so the SCU closes the
                // transaction it opened.
                var finish = await scu.FinishTransactionAsync(new FinishTransactionRequest { TransactionNumber = start.TransactionNumber, ClientId = "POS-1", ProcessType = "Kassenbeleg-V1", ProcessDataBase64 = "QmVsZWc=" });

                // The finish result must match its start: the same number, a StartTime equal to
                // start's TimeStamp, the process data returned unchanged, and the public key that
                // GetTseInfoAsync reports.
                Assert.Equal(start.TransactionNumber, finish.TransactionNumber);
                Assert.Equal(start.TimeStamp, finish.StartTime);
                Assert.Equal("QmVsZWc=", finish.ProcessDataBase64);
                Assert.Equal((await scu.GetTseInfoAsync()).PublicKeyBase64, finish.SignatureData.PublicKeyBase64);
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                nutShell.Stop();
            }
        }

        [Fact]
        public void AHelperGetsItsLifecycleAndMessagesThroughHelperNutShellAndEchoesTheQueue()
        {
            // This queue is hosted directly, without a nut shell, so that the helper's "posurl"
            // setting has something to echo against.
            var queue = new PackageConfiguration { Id = Guid.NewGuid(), Url = new[] { "rest://localhost:18511/queue" } };
            // SetupServiceForObject returns the hosts it opened, and they are closed in finally.
            var hosts = HostingHelper.SetupServiceForObject(queue, new Queue(queue.Id, new Dictionary<string, object>()), new ServiceCollection().AddLogging());
            var logFile = SetDomainData("jalrobex.Middleware.Helper.Log");
            try
            {
                var helper = new HelperNutShell();
                // The indexer initializer adds "posurl" to the Configuration dictionary that
                // already exists, rather than assigning a new dictionary.
                helper.Start(AppDomain.CurrentDomain, new PackageConfiguration { Id = Guid.NewGuid(), Package = "jalrobex.Middleware.Helper.Log", Version = "1.3.5", Configuration = { ["posurl"] = "rest://127.0.0.1:18511/queue" } });
                // The calls follow the lifecycle order. From the expected log, Start writes
                // StartBegin and Stop writes StopEnd.
                helper.StartEnd();
                helper.SendMessage("{\"ftQueueRow\":1}");
                helper.StopBegin();
                helper.Stop();
            }
            finally
            {
                hosts.ForEach(host => host.Close());
            }

            // In this 1.3.5 run the queue's echo answer comes between StartEnd and the message,
            // and there is no "Helper Init" line.
            Assert.Equal(new[] { "Helper StartBegin", "Helper StartEnd", "Helper echo answered by the queue at rest://127.0.0.1:18511/queue: Hello queue!", "Helper message: {\"ftQueueRow\":1}", "Helper StopBegin", "Helper StopEnd" }, HelperCalls(logFile));
        }

        [Fact]
        public void AHelperBelow131IsCreatedByHelperNutShellAndItsTelemetryReachesTheLog()
        {
            var logFile = SetDomainData("jalrobex.Middleware.Helper.Log");
            // Telemetry is turned on only after SetDomainData, because SetDomainData sets
            // TelemetryOptOut back to true.
            AppDomain.CurrentDomain.SetData("TelemetryOptOut", false);
            var channel = new RecordingChannel();
            // The active configuration's channel is swapped for the recording one, so the items
            // the helper sends can be counted at the end.
            var defaultChannel = Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.Active.TelemetryChannel;
            Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.Active.TelemetryChannel = channel;
            // The replaced channel's sender thread would otherwise outlive the test.
            defaultChannel.Dispose();
            var helper = new HelperNutShell();
            // This 1.3.0 configuration has no "posurl", so no echo line is expected.
            helper.Start(AppDomain.CurrentDomain, new PackageConfiguration { Id = Guid.NewGuid(), Package = "jalrobex.Middleware.Helper.Log", Version = "1.3.0" });
            helper.StartEnd();
            helper.SendMessage("{\"ftQueueRow\":1}");
            helper.StopBegin();
            helper.Stop();

            // For this version, "Helper Init" comes before StartBegin.
            Assert.Equal(new[] { "Helper Init", "Helper StartBegin", "Helper StartEnd", "Helper message: {\"ftQueueRow\":1}", "Helper StopBegin", "Helper StopEnd" }, HelperCalls(logFile));
            // At least one telemetry item must have reached the recording channel.
            Assert.NotEmpty(channel.Items);
        }

        [Fact]
        public void StopDisposesADisposableQueue()
        {
            // The package name is the test assembly itself.
            SetDomainData("jalrobex.service.launcher.Tests");
            // AssemblyFiles is narrowed to this assembly, so the package lookup finds
            // DisposableQueueBootstrapper.
            AppDomain.CurrentDomain.SetData("AssemblyFiles", new[] { typeof(DisposableQueueBootstrapper).Assembly.Location });
            var nutShell = new QueueNutShell();
            // QueueNutShell.Start takes the configuration as JSON. The empty Url array means no
            // endpoint is hosted.
            nutShell.Start(JsonConvert.SerializeObject(new PackageConfiguration { Id = Guid.NewGuid(), Package = "jalrobex.service.launcher.Tests", Version = "1.3.5", Url = new string[0] }));
            nutShell.Stop();

            // The slot is set only by DisposableQueue.Dispose, so true shows that Stop disposed
            // the queue.
            Assert.Equal(true, AppDomain.CurrentDomain.GetData("QueueDisposed"));
        }

        /// <summary>
        /// Registers a DisposableQueue as the IPOS singleton. The queue is built from Id and
        /// Configuration as they stand when ConfigureServices runs.
        /// </summary>
        public class DisposableQueueBootstrapper : IMiddlewareBootstrapper
        {
            public Guid Id { get; set; }
            public Dictionary<string, object> Configuration { get; set; }
            public void ConfigureServices(IServiceCollection services) => services.AddSingleton<jalrobex.ifPOS.v1.IPOS>(new DisposableQueue(Id, Configuration));
        }

        /// <summary>
        /// Records its disposal in the "QueueDisposed" domain slot, where the test can see it.
        /// </summary>
        public class DisposableQueue : Queue, IDisposable
        {
            public DisposableQueue(Guid id, Dictionary<string, object> configuration) : base(id, configuration) { }
            public void Dispose() => AppDomain.CurrentDomain.SetData("QueueDisposed", true);
        }

        /// <summary>
        /// Each version gets its own port, so the two cases never share a listener.
        /// </summary>
        [Theory]
        [InlineData("1.2.0", 18600)]
        [InlineData("1.3.0", 18601)]
        public async Task AnOlderQueueHostedByQueueNutShellAnswersEcho(string version, int port)
        {
            SetDomainData("jalrobex.Middleware.Queue.InMemory");
            var nutShell = new QueueNutShell();
            nutShell.Start(JsonConvert.SerializeObject(new PackageConfiguration { Id = Guid.NewGuid(), Package = "jalrobex.Middleware.Queue.InMemory", Version = version, Url = new[] { $"rest://localhost:{port}/queue" } }));
            try
            {
                var pos = new MonoHttpPos(new HttpPosClientOptions { Url = new Uri($"http://127.0.0.1:{port}/queue") });
                Assert.Equal("Hello", (await pos.EchoAsync(new EchoRequest { Message = "Hello" })).Message);
            }
            finally
            {
                nutShell.Stop();
            }
        }

        [Fact]
        public void AnIATSSCDHostedBySSCDNutShellAnswersEchoOverSoap()
        {
            // The AT SCU, version 1.2.0, is given an http URL and is called over SOAP.
            SetDomainData("jalrobex.Middleware.SCU.AT.InMemory");
            var nutShell = new SSCDNutShell();
            nutShell.Start(new PackageConfiguration { Id = Guid.NewGuid(), Package = "jalrobex.Middleware.SCU.AT.InMemory", Version = "1.2.0", Url = new[] { "http://localhost:18602/scu" } });
            try
            {
                // A BasicHttpBinding channel for IATSSCD calls Echo, which must return its
                // argument.
                Assert.Equal("Hello", new ChannelFactory<IATSSCD>(new BasicHttpBinding(), "http://127.0.0.1:18602/scu").CreateChannel().Echo("Hello"));
            }
            finally
            {
                nutShell.Stop();
            }
        }

        [Fact]
        public async Task ADESSCDBelow131HostedBySSCDNutShellAnswersEcho()
        {
            SetDomainData("jalrobex.Middleware.SCU.DE.InMemory");
            var nutShell = new SSCDNutShell();
            // Version 1.3.0 of the DE SCU, reached through the same REST client factory as the
            // 1.3.5 test.
            nutShell.Start(new PackageConfiguration { Id = Guid.NewGuid(), Package = "jalrobex.Middleware.SCU.DE.InMemory", Version = "1.3.0", Url = new[] { "rest://localhost:18603/scu" } });
            try
            {
                var scu = new DESSCDClientFactory().CreateClient(new ClientConfiguration { Url = "rest://127.0.0.1:18603/scu", UrlType = "rest" });
                Assert.Equal("Hello", (await scu.EchoAsync(new ScuDeEchoRequest { Message = "Hello" })).Message);
            }
            finally
            {
                nutShell.Stop();
            }
        }

        [Fact]
        public async Task TheUrlTypePicksTheTransport()
        {
            // One object gets two endpoints: the http URL on 18512 and the rest URL on 18513.
            var configuration = new PackageConfiguration { Id = Guid.NewGuid(), Url = new[] { "http://localhost:18512/scu", "rest://localhost:18513/scu" } };
            var hosts = HostingHelper.SetupServiceForObject(configuration, new InMemoryDESSCD(), new ServiceCollection().AddLogging());
            // The slots are set after hosting but before any client is created, since the factory
            // reads slots such as ScuTimeout.
            SetDomainData("jalrobex.Middleware.Queue.InMemory");
            try
            {
                var factory = new DESSCDClientFactory();
                // No UrlType with an http URL gives the SOAP client.
                Assert.Equal("SOAP", (await factory.CreateClient(new ClientConfiguration { Url = "http://127.0.0.1:18512/scu" }).EchoAsync(new ScuDeEchoRequest { Message = "SOAP" })).Message);
                Assert.Equal("REST", (await factory.CreateClient(new ClientConfiguration { Url = "rest://127.0.0.1:18513/scu", UrlType = "rest" }).EchoAsync(new ScuDeEchoRequest { Message = "REST" })).Message);
                // UrlType "grpc" fails inside CreateClient itself, before any call, with a message
                // that mentions gRPC.
                Assert.Contains("gRPC", Assert.Throws<NotImplementedException>(() => factory.CreateClient(new ClientConfiguration { Url = "http://127.0.0.1:18514", UrlType = "grpc" })).Message);
            }
            finally
            {
                hosts.ForEach(host => host.Close());
            }
        }

        [Fact]
        public async Task WithoutATimeoutACallWaitsScuTimeoutSeconds()
        {
            // A server that takes the connection and never answers.
            var listener = new TcpListener(IPAddress.Loopback, 18515);
            // The listener accepts connections but never reads from them or replies.
            listener.Start();
            SetDomainData("jalrobex.Middleware.Queue.InMemory");
            // This replaces SetDomainData's default of 15 with 1. With RetryCount 0, the call
            // should fail after about one second.
            AppDomain.CurrentDomain.SetData("ScuTimeout", 1);
            try
            {
                var scu = new DESSCDClientFactory().CreateClient(new ClientConfiguration { Url = "rest://127.0.0.1:18515/scu", UrlType = "rest", RetryCount = 0 });
                var watch = Stopwatch.StartNew();
                await Assert.ThrowsAsync<TimeoutException>(() => scu.EchoAsync(new ScuDeEchoRequest { Message = "Hello" }));
                // The window runs from the one-second timeout up to a loose ten-second limit.
                Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(10));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task AFailedCallIsRetriedRetryCountTimesFiveSecondsApart()
        {
            SetDomainData("jalrobex.Middleware.Queue.InMemory");
            var factory = new DESSCDClientFactory();
            var configuration = new ClientConfiguration { Url = "rest://127.0.0.1:18516/scu", UrlType = "rest", RetryCount = 0 };
            var refused = Stopwatch.StartNew();
            // Nothing listens on 18516 yet, so with no retries the refused connection fails at
            // once, well under the five-second retry gap.
            await Assert.ThrowsAsync<HttpRequestException>(() => factory.CreateClient(configuration).EchoAsync(new ScuDeEchoRequest { Message = "Hello" }));
            Assert.True(refused.Elapsed < TimeSpan.FromSeconds(5));

            // Refused at first, answered by the retry once the SCU is up.
            configuration.RetryCount = 1;
            // The SCU is built before the stopwatch starts, so its slow key generation is not
            // counted.
            var scu = new InMemoryDESSCD(); // its RSA key takes seconds under Mono
            var watch = Stopwatch.StartNew();
            // The same configuration object, now set to one retry, produces a new client. Its
            // first attempt is refused.
            var echo = factory.CreateClient(configuration).EchoAsync(new ScuDeEchoRequest { Message = "Hello" });
            // The one-second wait lets the first attempt fail before the host comes up.
            await Task.Delay(1000);
            var hosts = HostingHelper.SetupServiceForObject(new PackageConfiguration { Id = Guid.NewGuid(), Url = new[] { "rest://localhost:18516/scu" } }, scu, new ServiceCollection().AddLogging());
            try
            {
                Assert.Equal("Hello", (await echo).Message);
                // Timeline: refused near 0 s, host up after about 1 s, retry answered at about 5
                // s. So at least five seconds must pass.
                Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(5));
            }
            finally
            {
                hosts.ForEach(host => host.Close());
            }
        }

        /// <summary>The helper's lines in the log, from "Helper" on.</summary>
        private static string[] HelperCalls(string logFile)
        {
            // ReadWrite sharing lets the file be read even while another handle still has it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // For a line ending in "INF: Helper message: x", IndexOf finds ": Helper ", adding
                // 2 skips ": ", and the result is "Helper message: x". Trim drops the "\r" left
                // over from splitting on '\n'.
                return reader.ReadToEnd().Split('\n').Where(line => line.Contains(": Helper ")).Select(line => line.Substring(line.IndexOf(": Helper ") + 2).Trim()).ToArray();
            }
        }

        /// <summary>The data slots ftService gives a package's domain, here in the tests' own; returns the log file.</summary>
        private static string SetDomainData(string package)
        {
            // Each call gets its own log file in the temp folder, so runs do not read each other's
            // lines.
            var logFile = Path.Combine(Path.GetTempPath(), $"launcher-{Guid.NewGuid()}.log");
            // Defaults: offline, telemetry opted out, a 15-second SCU timeout, and every
            // jalrobex.Middleware DLL in the test bin folder as AssemblyFiles.
            var data = new Dictionary<string, object>
            {
                ["Package"] = package,
                ["Version"] = "1.3.5",
                ["CashBoxId"] = Guid.NewGuid(),
                ["Sandbox"] = false,
                ["UseOffline"] = true,
                ["TelemetryOptOut"] = true,
                ["ServiceFolder"] = Path.GetTempPath(),
                ["LogFile"] = logFile,
                ["Verbosity"] = LogLevel.Information,
                ["ScuTimeout"] = 15,
                ["AssemblyFiles"] = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "jalrobex.Middleware.*.dll")
            };
            // Only these keys are overwritten. Other slots, such as "QueueDisposed", keep whatever
            // earlier tests left in them.
            foreach (var slot in data)
            {
                AppDomain.CurrentDomain.SetData(slot.Key, slot.Value);
            }
            return logFile;
        }
    }

    /// <summary>
    /// Not in the "AppDomain data" collection, because the launcher runs in a process of its own.
    /// </summary>
    public class MessageTests
    {
        [Fact]
        public async Task AReceiptSignedByTheQueueThroughItsScuReachesTheHelper()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var folder = StartTests.CreateLauncherFolder();
            var packages = Directory.CreateDirectory(Path.Combine(folder, "packages")).FullName;
            // ifPOS and Abstractions are packed at 1.0.0, and the three middleware packages depend
            // on both.
            StartTests.Pack(packages, "jalrobex.ifPOS", "1.0.0", bin);
            StartTests.Pack(packages, "jalrobex.Middleware.Abstractions", "1.0.0", bin);
            foreach (var package in new[] { "jalrobex.Middleware.SCU.DE.InMemory", "jalrobex.Middleware.Queue.InMemory", "jalrobex.Middleware.Helper.Log" })
            {
                StartTests.Pack(packages, package, "1.3.5", bin, "jalrobex.ifPOS", "jalrobex.Middleware.Abstractions");
            }
            // The queue reaches its SCU over SOAP.
            File.WriteAllText(Path.Combine(folder, "configuration.json"), "{\"TimeStamp\":1," +
                $"\"ftSignaturCreationDevices\":[{{\"Id\":\"{Guid.NewGuid()}\",\"Package\":\"jalrobex.Middleware.SCU.DE.InMemory\",\"Version\":\"1.3.5\",\"Url\":[\"http://localhost:18520/scu\"]}}]," +
                $"\"ftQueues\":[{{\"Id\":\"{Guid.NewGuid()}\",\"Package\":\"jalrobex.Middleware.Queue.InMemory\",\"Version\":\"1.3.5\",\"Url\":[\"rest://localhost:18521/queue\"],\"Configuration\":{{\"scuurl\":\"http://127.0.0.1:18520/scu\"}}}}]," +
                $"\"helpers\":[{{\"Id\":\"{Guid.NewGuid()}\",\"Package\":\"jalrobex.Middleware.Helper.Log\",\"Version\":\"1.3.5\",\"Configuration\":{{}}}}]}}");

            // The output-event thread appends to this builder, so every read takes the same lock.
            var output = new StringBuilder();
            bool Received()
            {
                lock (output)
                {
                    return output.ToString().Contains("Helper message: {\"cbReceiptReference\":\"R-1\"");
                }
            }
            // The service folder sits inside the launcher folder, so deleting that folder removes
            // it as well.
            var launcher = StartTests.StartLauncher(folder, $"-useoffline=true -cashboxid={Guid.NewGuid()} -servicefolder=\"{Path.Combine(folder, "service")}\" -telemetry-optout=true", output);
            try
            {
                var pos = new MonoHttpPos(new HttpPosClientOptions { Url = new Uri("http://127.0.0.1:18521/queue") });
                // This is null if the queue never answered before the tries ran out or the
                // launcher exited.
                Assert.NotNull(await StartTests.WaitForEchoAsync(pos, launcher));
                // Signing goes through the queue to its SCU over the SOAP URL in the queue's
                // configuration.
                var receipt = await pos.SignAsync(new ReceiptRequest { cbReceiptReference = "R-1", cbReceiptMoment = DateTime.UtcNow });
                // Single also fails if there is no signature of that type or more than one.
                Assert.Equal("1", receipt.ftSignatures.Single(signature => signature.ftSignatureType == 0x4445000000000010).Data);
                // Polls up to 50 times at 100 ms intervals, about five seconds, for the helper to
                // log the receipt.
                for (var tries = 0; tries < 50 && !Received(); tries++)
                {
                    await Task.Delay(100);
                }
            }
            finally
            {
                StartTests.Stop(launcher);
            }
            // After SIGINT, the launcher must exit with code 0.
            Assert.Equal(0, launcher.ExitCode);
            Assert.True(Received());
            // The folder is deleted only when every assertion has passed.
            Directory.Delete(folder, true);
        }
    }
}
