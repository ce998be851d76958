/*
 * Checks three things. First, which lib framework folder PackageDownloader takes from a package's
 * assembly references. Second, that an older package with a DLL loose under lib installs from a
 * local feed with only its framework-folder assembly listed. Third, that ReflectionHelpers finds a
 * package's types by name or interface among the files in the AssemblyFiles slot. The class shares
 * the "AppDomain data" collection because it writes that slot.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using jalrobex.Middleware.Abstractions;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.PackageDownload;
using Microsoft.Extensions.Logging.Abstractions;
using NuGet;
using PackageDownloader = jalrobex.service.launcher.PackageDownload.PackageDownloader;
using Xunit;

namespace jalrobex.service.launcher.Tests
{
    [Collection("AppDomain data")]
    public class PackageTests
    {
        /// <summary>
        /// Expected picks: net461 over net45 and netstandard2.0; net45 over net40 and net48;
        /// netstandard2.0 over 1.3 and 2.1 when net48 is the only .NET Framework folder.
        /// </summary>
        [Theory]
        [InlineData("net45 net461 netstandard2.0", "net461")]
        [InlineData("net40 net45 net48 netstandard2.0", "net45")]
        [InlineData("net48 netstandard1.3 netstandard2.0 netstandard2.1", "netstandard2.0")]
        public void PackageDownloaderPicksTheClosestFrameworkTo46(string frameworks, string expected)
        {
            var downloader = new PackageDownloader(NullLogger<PackageDownloader>.Instance, Path.GetTempPath(), "http://localhost:18999/", false);
            // Each framework becomes a reference to lib/{framework}/a.dll.
            var references = frameworks.Split(' ').Select(f => new PhysicalPackageAssemblyReference { TargetPath = $"lib/{f}/a.dll" });

            var picked = downloader.GetClosestSupportedAssemblyReferences(references).Single();

            // Backslashes are normalised, so the comparison does not depend on the path separator.
            Assert.Equal($"lib/{expected}/a.dll", picked.Path.Replace('\\', '/'));
        }

        [Fact]
        public void AnOlderPackageWithAnAssemblyDirectlyUnderLibInstalls()
        {
            var feed = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "feed-" + Guid.NewGuid())).FullName;
            var builder = new PackageBuilder { Id = "Older", Version = SemanticVersion.Parse("1.2.0"), Description = "Older" };
            builder.Authors.Add("tests");
            var dll = typeof(PackageTests).Assembly.Location;
            // The same DLL goes in twice: once loose under lib and once under lib/net40.
            builder.Files.Add(new PhysicalPackageFile { SourcePath = dll, TargetPath = "lib/a.dll" });
            builder.Files.Add(new PhysicalPackageFile { SourcePath = dll, TargetPath = "lib/net40/b.dll" });
            using (var stream = File.Create(Path.Combine(feed, "Older.1.2.0.nupkg")))
            {
                builder.Save(stream);
            }
            var folder = Path.Combine(feed, "installed");
            // The install reads the launcher's exe.config.
            typeof(Configuration).GetField("_entryAssembly", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, typeof(Configuration).Assembly);
            var downloader = new PackageDownloader(NullLogger<PackageDownloader>.Instance, feed, "http://localhost:18999/", false);

            // With useOffline true, the package is installed from the feed folder given to the
            // constructor.
            Assert.True(downloader.TryDownload("Older", "1.2.0", folder, useOffline: true));
            // The assemblies file lists only the net40 DLL, as a path relative to the package
            // folder. The loose lib/a.dll does not appear.
            Assert.Equal(new[] { Path.Combine("Older.1.2.0", "lib", "net40", "b.dll") }, File.ReadAllLines(Path.Combine(folder, PackageDownloader.Assemblies_Filename)));
        }

        [Fact]
        public void ReflectionHelpersFindTypesByNameThenByInterface()
        {
            const string package = "jalrobex.Middleware.Queue.InMemory";
            // The slot holds only the queue package's DLL, so every lookup below searches that one
            // assembly.
            AppDomain.CurrentDomain.SetData("AssemblyFiles", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, package + ".dll") });

            // A lookup by interface alone finds the bootstrapper.
            Assert.Equal("PosBootstrapper", ReflectionHelpers.GetTypeThatInheritsInterfaceFromPackage<IMiddlewareBootstrapper>(package).Name);
            Assert.Equal("PosBootstrapper", ReflectionHelpers.GetTypeFromPackage("PosBootstrapper", "IPOS", package).Name);
            // No type matches the name "jalrobex.service.worker", so the lookup falls back to the
            // type that implements IPOS.
            Assert.Equal("Queue", ReflectionHelpers.GetTypeFromPackage("jalrobex.service.worker", "IPOS", package).Name);
        }
    }
}
