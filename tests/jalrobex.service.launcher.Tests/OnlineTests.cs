/*
 * Tests the launcher against a packages server process on a free localhost port. That server's
 * folder holds the packed packages plus, for this cash box, an access token and a configuration
 * with TimeStamp 7 and one 1.3.5 queue. Two tests run the launcher executable through
 * RunLauncherAsync. The others drive Configuration in this process after UseServer sets its static
 * settings and, by reflection, its entry assembly. The "Configuration" collection keeps these
 * tests from running in parallel over those statics, and Dispose kills the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using jalrobex.Middleware.Interface.Client.Http;
using jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono;
using jalrobex.storage.serialization.V0;
using Xunit;

namespace jalrobex.service.launcher.Tests
{
    /// <summary>The launcher against the stand-in packages server, started here on a free localhost port.</summary>
    [Collection("Configuration")]
    public class OnlineTests : IDisposable
    {
        private const string AccessToken = "c2PcofB6RUVzr9Nn";
        private readonly Guid _cashBoxId = Guid.NewGuid();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own ports and server
        /// folder.
        /// </summary>
        private readonly int _port = FreePort();
        private readonly int _queuePort = FreePort();
        private readonly string _serverFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "packages-server-" + Guid.NewGuid())).FullName;
        /// <summary>
        /// Stays null unless StartServer ran, which Dispose checks.
        /// </summary>
        private Process _server;

        [Fact]
        public async Task OnlineStartDownloadsTheConfigurationAndPackagesAndRunsTheQueue()
        {
            StartServer();
            var (output, exitCode) = await RunLauncherAsync(StartTests.CreateLauncherFolder(), OnlineArguments);

            Assert.Equal(0, exitCode);
            // TimeStamp 7 comes from the configuration.json that StartServer writes for this cash
            // box.
            Assert.Contains($"Cash box {_cashBoxId}: configuration TimeStamp 7, packages updated True", output);
            Assert.Contains("Installed package jalrobex.Middleware.Queue.InMemory 1.3.5", output);
        }

        [Fact]
        public async Task WithTheServerDownTheSavedConfigurationAndInstalledPackagesRun()
        {
            StartServer();
            var folder = StartTests.CreateLauncherFolder();
            // A first online run saves the configuration and installs the packages before the
            // server is killed.
            await RunLauncherAsync(folder, OnlineArguments);
            _server.Kill();
            // Waiting for exit makes sure the port is closed before the second run.
            _server.WaitForExit();

            // The settings of the first start are read back from the exe.config.
            var (output, exitCode) = await RunLauncherAsync(folder, "-connectionretry=2");

            Assert.Equal(0, exitCode);
            // The second run gets a refused connection but still starts from the saved
            // configuration, and installs nothing.
            Assert.Contains("Connection refused", output);
            Assert.Contains($"Load configuration from {Path.Combine(folder, "service", $"Configuration-{_cashBoxId}.json")}", output);
            Assert.Contains("packages updated False", output);
            Assert.DoesNotContain("Installed package", output);
        }

        [Fact]
        public void AWrongAccessTokenIsRefused()
        {
            StartServer();
            // One retry is enough here, because the server is up and answers.
            UseServer("d3Jvbmc=", retries: 1);

            // A wrong token makes the constructor throw rather than fall back.
            Assert.Throws<ArgumentException>(() => new Configuration());

            Configuration.AccessToken = AccessToken;
            var configuration = new Configuration();
            // The right token loads TimeStamp 7 from the server and marks the packages for update.
            Assert.Equal(7, configuration.Data.TimeStamp);
            Assert.True(configuration.UpdatePackage);
        }

        [Fact]
        public void AfterItsRetriesTheLauncherFallsBackToTheSavedConfiguration()
        {
            // No server is started, so every attempt on this port is refused.
            UseServer(AccessToken, retries: 2);
            // The saved file carries TimeStamp 3 and a helper named "saved", so a fallback can be
            // told apart from a download.
            File.WriteAllText(Path.Combine(Configuration.ServiceFolder, $"Configuration-{_cashBoxId}.json"), "{\"TimeStamp\":3,\"helpers\":[{\"Package\":\"saved\"}]}");

            var watch = Stopwatch.StartNew();
            var configuration = new Configuration();

            // Two retries take at least a second before Configuration gives up and loads the saved
            // file.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1));
            Assert.Equal("saved", configuration.Data.helpers[0].Package);
            Assert.False(configuration.UpdatePackage);
        }

        [Fact]
        public void TheProxyIsStoredEncryptedReadBackAndAppliedToEveryPackageDomain()
        {
            UseServer(AccessToken, retries: 1);
            Configuration.SetFromArgument("proxy", "address=http://proxy.local:3128;username=user;password=secret");

            // This is the exe.config of the entry assembly, which UseServer set to the
            // Configuration assembly.
            var exeConfig = Configuration.GetEntryAssembly().Location + ".config";
            Assert.Contains("key=\"proxy\"", File.ReadAllText(exeConfig));
            // The proxy key is written, but the password does not appear in plain text.
            Assert.DoesNotContain("secret", File.ReadAllText(exeConfig));
            foreach (var field in new[] { "_exeConfig", "_Proxy" })
            {
                // Clearing these cached statics forces the next reads to come back from the file.
                typeof(Configuration).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            // The address and password round-trip through the encrypted setting.
            Assert.Equal(new Uri("http://proxy.local:3128"), Configuration.Proxy.Address);
            Assert.Equal("secret", Configuration.ProxyPassword);

            var createDomain = typeof(ftService).GetMethod("CreateDomain", BindingFlags.NonPublic | BindingFlags.Static);
            // CreateDomain is private and static, so it is invoked by reflection with a minimal
            // package configuration.
            var domain = (AppDomain)createDomain.Invoke(null, new object[] { new PackageConfiguration { Package = "any", Version = "1.3.5" } });
            try
            {
                // DoCallBack runs the static reader inside the new domain. The result comes back
                // through a domain slot.
                domain.DoCallBack(ReadProxyOfDomain);
                // Uri.ToString adds the trailing slash that the setting lacked.
                Assert.Equal("http://proxy.local:3128/", domain.GetData("proxy address"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ReadProxyOfDomain() => AppDomain.CurrentDomain.SetData("proxy address", ((WebProxy)WebRequest.DefaultWebProxy).Address.ToString());

        /// <summary>
        /// Online settings for the executable's first start. The second start in
        /// WithTheServerDownTheSavedConfigurationAndInstalledPackagesRun passes only
        /// -connectionretry.
        /// </summary>
        private string OnlineArguments => $"-useoffline=false -packagesurl=http://localhost:{_port}/ -cashboxid={_cashBoxId} -accesstoken={AccessToken} -telemetry-optout=true";

        private async Task<(string output, int exitCode)> RunLauncherAsync(string folder, string arguments)
        {
            var output = new StringBuilder();
            // The service folder is always under the given launcher folder, so a second run finds
            // the first run's saved files.
            var launcher = StartTests.StartLauncher(folder, $"{arguments} -servicefolder=\"{Path.Combine(folder, "service")}\"", output);
            try
            {
                // The queue port is the one StartServer wrote into the server's configuration.
                var echo = await StartTests.WaitForEchoAsync(new MonoHttpPos(new HttpPosClientOptions { Url = new Uri($"http://localhost:{_queuePort}/queue") }), launcher);
                Assert.Equal("Hello", echo?.Message);
            }
            finally
            {
                StartTests.Stop(launcher);
            }
            return (output.ToString(), launcher.ExitCode);
        }

        /// <summary>In this process: Configuration asks the server (or the closed port) for this cash box.</summary>
        private void UseServer(string accessToken, int retries)
        {
            // Pointing the entry assembly at Configuration's own assembly decides which exe.config
            // the settings use.
            typeof(Configuration).GetField("_entryAssembly", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, typeof(Configuration).Assembly);
            Configuration.UseOffline = false;
            Configuration.PackagesUrl = $"http://localhost:{_port}/";
            Configuration.CashBoxId = _cashBoxId;
            Configuration.AccessToken = accessToken;
            Configuration.ConnectionRetry = retries;
            // This is where Configuration keeps and reads back Configuration-{cashbox}.json.
            Configuration.ServiceFolder = Directory.CreateDirectory(Path.Combine(_serverFolder, "service")).FullName;
        }

        private void StartServer()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            StartTests.Pack(_serverFolder, "jalrobex.ifPOS", "1.0.0", bin);
            StartTests.Pack(_serverFolder, "jalrobex.Middleware.Abstractions", "1.0.0", bin);
            StartTests.Pack(_serverFolder, "jalrobex.Middleware.Queue.InMemory", "1.3.5", bin, "jalrobex.ifPOS", "jalrobex.Middleware.Abstractions");
            var cashBox = Directory.CreateDirectory(Path.Combine(_serverFolder, _cashBoxId.ToString())).FullName;
            // The access token and configuration sit in a folder named after the cash box id.
            File.WriteAllText(Path.Combine(cashBox, "accesstoken"), AccessToken);
            File.WriteAllText(Path.Combine(cashBox, "configuration.json"), "{\"TimeStamp\":7,\"ftQueues\":[{\"Id\":\"" + Guid.NewGuid() +
                "\",\"Package\":\"jalrobex.Middleware.Queue.InMemory\",\"Version\":\"1.3.5\",\"Url\":[\"rest://localhost:" + _queuePort + "/queue\"],\"Configuration\":{}}]}");

            // The server DLL is found by climbing five levels up from the test bin folder.
            var server = Path.Combine(bin, "../../../../../stubs/jalrobex.PackagesServer/bin/Debug/net10.0/jalrobex.PackagesServer.dll");
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" \"{_serverFolder}\" {_port}") { UseShellExecute = false, RedirectStandardOutput = true });
            // Polls for up to 100 × 100 ms, about ten seconds, until a TCP connect succeeds. If it
            // never does, the method returns quietly.
            for (var tries = 0; tries < 100; tries++)
            {
                try
                {
                    new TcpClient("localhost", _port).Dispose();
                    return;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener stops at once, so the port can
            // be reused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Kills the server only if it was started and is still running.
        /// </summary>
        public void Dispose()
        {
            if (_server != null && !_server.HasExited)
            {
                _server.Kill();
            }
        }
    }
}
