/*
 * Runs the launcher as its user would, from a folder holding only its executables and libraries.
 * Packages are packed into that folder's local feed, and configuration.json defines one queue. The
 * launcher starts under mono in offline mode and is stopped with SIGINT. The test checks echo and
 * sign on the queue's REST URL, the exit code, the output, and the saved files. The internal
 * static helpers are shared by MessageTests and OnlineTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.Middleware.Interface.Client.Http;
using jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono;
using NuGet;
using Xunit;

namespace jalrobex.service.launcher.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task QueueStartedOfflineFromTheLocalFeedAnswersEchoAndSignOnItsRestUrl()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var folder = CreateLauncherFolder();
            var packages = Directory.CreateDirectory(Path.Combine(folder, "packages")).FullName;
            Pack(packages, "jalrobex.ifPOS", "1.0.0", bin);
            Pack(packages, "jalrobex.Middleware.Abstractions", "1.0.0", bin);
            Pack(packages, "jalrobex.Middleware.Queue.InMemory", "1.3.5", bin, "jalrobex.ifPOS", "jalrobex.Middleware.Abstractions");
            // One queue on 18412, with an empty Configuration.
            File.WriteAllText(Path.Combine(folder, "configuration.json"), "{\"TimeStamp\":1,\"ftQueues\":[{\"Id\":\"" + Guid.NewGuid() +
                "\",\"Package\":\"jalrobex.Middleware.Queue.InMemory\",\"Version\":\"1.3.5\",\"Url\":[\"rest://localhost:18412/queue\"],\"Configuration\":{}}]}");

            var cashBoxId = Guid.NewGuid();
            var output = new StringBuilder();
            var launcher = StartLauncher(folder, $"-useoffline=true -cashboxid={cashBoxId} -servicefolder=\"{Path.Combine(folder, "service")}\" -telemetry-optout=true", output);
            try
            {
                var pos = new MonoHttpPos(new HttpPosClientOptions { Url = new Uri("http://localhost:18412/queue") });
                var echo = await WaitForEchoAsync(pos, launcher);
                Assert.Equal("Hello", echo?.Message);

                var first = await pos.SignAsync(new ReceiptRequest { cbReceiptReference = "R-1", cbTerminalID = "T1", cbReceiptMoment = DateTime.UtcNow });
                var second = await pos.SignAsync(new ReceiptRequest { cbReceiptReference = "R-2", cbTerminalID = "T1", cbReceiptMoment = DateTime.UtcNow });
                // Two receipts signed in order get queue rows 1 and 2.
                Assert.Equal(new[] { 1L, 2L }, new[] { first.ftQueueRow, second.ftQueueRow });
                Assert.Equal("R-2", second.cbReceiptReference);
            }
            finally
            {
                Stop(launcher);
            }
            Assert.Equal(0, launcher.ExitCode);
            Assert.Contains("Installed package jalrobex.Middleware.Queue.InMemory 1.3.5", output.ToString());
            Assert.Contains("Stopped", output.ToString());
            // Offline start still saves the configuration under the service folder.
            Assert.True(File.Exists(Path.Combine(folder, "service", $"Configuration-{cashBoxId}.json")));
            // The per-cash-box assemblies.txt must contain an entry for the ifPOS 1.0.0
            // dependency.
            Assert.Contains(File.ReadAllLines(Path.Combine(folder, "service", cashBoxId.ToString(), "assemblies.txt")), a => a.StartsWith("jalrobex.ifPOS.1.0.0"));
            Directory.Delete(folder, true);
        }

        /// <summary>The launcher as its user installs it: the exe and its libraries in a folder of their own.</summary>
        internal static string CreateLauncherFolder()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid())).FullName;
            // Only top-level .dll and .exe files are copied. Subfolders and .config files stay
            // behind.
            foreach (var file in Directory.GetFiles(bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return folder;
        }

        internal static Process StartLauncher(string folder, string arguments, StringBuilder output)
        {
            // Output is redirected so the test can read the launcher's log. The working directory
            // is the launcher folder, which also holds the packages feed and configuration.json.
            var launcher = Process.Start(new ProcessStartInfo("mono", "jalrobex.service.launcher.exe " + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // The handler runs on another thread, so each append holds the same lock that readers
            // use.
            launcher.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
            launcher.BeginOutputReadLine();
            return launcher;
        }

        internal static async Task<EchoResponse> WaitForEchoAsync(IPOS pos, Process launcher)
        {
            // Up to 60 tries one second apart, ending early if the launcher exits. Returns null in
            // either case.
            for (var tries = 0; tries < 60 && !launcher.HasExited; tries++)
            {
                // Only HttpRequestException is retried. Any other failure ends the wait at once.
                try { return await pos.EchoAsync(new EchoRequest { Message = "Hello" }); }
                catch (HttpRequestException) { await Task.Delay(1000); }
            }
            return null;
        }

        /// <summary>Ctrl+C, then waits for the launcher to stop.</summary>
        internal static void Stop(Process launcher)
        {
            // kill -INT sends SIGINT, the same signal as Ctrl+C.
            Process.Start("kill", $"-INT {launcher.Id}").WaitForExit();
            // Fails the test if the launcher takes longer than 30 seconds to exit.
            Assert.True(launcher.WaitForExit(30000));
            // WaitForExit without a timeout also waits for the asynchronous output handlers to
            // finish, so the output is complete.
            launcher.WaitForExit();
        }

        internal static void Pack(string feed, string id, string version, string bin, params string[] dependencies)
        {
            var builder = new PackageBuilder { Id = id, Version = SemanticVersion.Parse(version), Description = id };
            builder.Authors.Add("tests");
            // The package holds one file, {id}.dll from the bin folder, under lib/net461.
            builder.Files.Add(new PhysicalPackageFile { SourcePath = Path.Combine(bin, id + ".dll"), TargetPath = $"lib/net461/{id}.dll" });
            // Every dependency uses the version spec "1.0.0", which NuGet reads as 1.0.0 or
            // higher, for .NET Framework 4.6.1.
            builder.DependencySets.Add(new PackageDependencySet(new FrameworkName(".NETFramework", new Version(4, 6, 1)), dependencies.Select(d => new PackageDependency(d, VersionUtility.ParseVersionSpec("1.0.0")))));
            // The file name {id}.{version}.nupkg is what the feed folder is searched for.
            using (var stream = File.Create(Path.Combine(feed, $"{id}.{version}.nupkg")))
            {
                builder.Save(stream);
            }
        }
    }
}
