using System;
using System.IO;
using System.Linq;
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
        [Theory]
        [InlineData("net45 net461 netstandard2.0", "net461")]
        [InlineData("net40 net45 net48 netstandard2.0", "net45")]
        [InlineData("net48 netstandard1.3 netstandard2.0 netstandard2.1", "netstandard2.0")]
        public void PackageDownloaderPicksTheClosestFrameworkTo46(string frameworks, string expected)
        {
            var downloader = new PackageDownloader(NullLogger<PackageDownloader>.Instance, Path.GetTempPath(), "http://localhost:18999/", false);
            var references = frameworks.Split(' ').Select(f => new PhysicalPackageAssemblyReference { TargetPath = $"lib/{f}/a.dll" });

            var picked = downloader.GetClosestSupportedAssemblyReferences(references).Single();

            Assert.Equal($"lib/{expected}/a.dll", picked.Path.Replace('\\', '/'));
        }

        [Fact]
        public void ReflectionHelpersFindTypesByNameThenByInterface()
        {
            const string package = "jalrobex.Middleware.Queue.InMemory";
            AppDomain.CurrentDomain.SetData("AssemblyFiles", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, package + ".dll") });

            Assert.Equal("PosBootstrapper", ReflectionHelpers.GetTypeThatInheritsInterfaceFromPackage<IMiddlewareBootstrapper>(package).Name);
            Assert.Equal("PosBootstrapper", ReflectionHelpers.GetTypeFromPackage("PosBootstrapper", "IPOS", package).Name);
            Assert.Equal("Queue", ReflectionHelpers.GetTypeFromPackage("jalrobex.service.worker", "IPOS", package).Name);
        }
    }
}
