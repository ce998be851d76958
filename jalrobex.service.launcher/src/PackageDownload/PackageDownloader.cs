/*
 * Fetches NuGet packages into a local folder and appends the paths of the assemblies to load from
 * them to an assemblies.txt list in that folder. Three repositories are held: a directory feed for
 * offline use, the jalrobex feed under packagesUrl plus "nuget/", and nuget.org. TryDownload picks
 * the offline or the jalrobex feed. It then sends versions below AssemblyNameHelper.Version_1_3
 * through NuGet's PackageManager with .NET 4.0 assemblies, and newer ones through
 * ExplicitPackageManager with a .NET Framework 4.6.1 or .NET Standard 2.0 target. An online
 * install that throws from a feed other than nuget.org is logged and retried once against
 * nuget.org. InitializeCredentialProvider sets static NuGet proxy and credential settings
 * independently of any instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using jalrobex.service.launcher.Helpers;
using Microsoft.Extensions.Logging;
using NuGet;
using HttpClient = NuGet.HttpClient;
using static jalrobex.service.launcher.Package;

namespace jalrobex.service.launcher.PackageDownload
{
    public class PackageDownloader
    {
        /// <summary>
        /// Creates the nuget.org feed, and both catch blocks compare against it by Source, so the
        /// fallback to nuget.org is attempted only from other feeds.
        /// </summary>
        private const string Nuget_Feed_Url = "https://www.nuget.org/api/v2/";

        public const string Assemblies_Filename = "assemblies.txt";

        private readonly IPackageRepository _localFeed;
        private readonly IPackageRepository _jalrobexFeed;
        private readonly IPackageRepository _nugetFeed;
        private readonly ILogger<PackageDownloader> _logger;
        private readonly bool _allowPrereleasePackages;

        /// <summary>
        /// packagesUrl is joined by plain concatenation, so it needs a trailing slash: a base
        /// ending in "/packages/" gives ".../packages/nuget/".
        /// </summary>
        public PackageDownloader(ILogger<PackageDownloader> logger, string localFeedDirectory, string packagesUrl, bool allowPrereleasePackages)
        {
            _localFeed = PackageRepositoryFactory.Default.CreateRepository(localFeedDirectory);
            _nugetFeed = PackageRepositoryFactory.Default.CreateRepository(Nuget_Feed_Url);
            _jalrobexFeed = PackageRepositoryFactory.Default.CreateRepository(packagesUrl + "nuget/");
            _logger = logger;
            _allowPrereleasePackages = allowPrereleasePackages;
        }

        /// <summary>
        /// Copies the static proxy configuration into NuGet's default settings, or removes the
        /// proxy entries when no address is set. It then installs a credential provider as the
        /// static default on NuGet's HttpClient, so later feed requests through NuGet use these
        /// settings.
        /// </summary>
        public static void InitializeCredentialProvider()
        {
            var settings = Settings.LoadDefaultSettings(null, null, null);
            if (Configuration.ProxyAddress != null)
            {
                settings.SetConfigValue("http_proxy", Configuration.ProxyAddress);
                if (Configuration.ProxyUsername != null)
                {
                    settings.SetConfigValue("http_proxy.user", Configuration.ProxyUsername);
                    // The final argument asks NuGet to store the password encrypted; user and
                    // password are written only when a username is configured.
                    settings.SetConfigValue("http_proxy.password", Configuration.ProxyPassword, true);
                }
            }
            else
            {
                settings.DeleteConfigValue("http_proxy");
                settings.DeleteConfigValue("http_proxy.user");
                settings.DeleteConfigValue("http_proxy.password");
            }

            var sourceProvider = new PackageSourceProvider(settings);
            HttpClient.DefaultCredentialProvider = new SettingsCredentialProvider(new PackageCredentialProvider(), sourceProvider);
        }


        public bool TryDownload(string packageId, string packageVersion, string packageFolder, bool useOffline = false)
        {
            // The offline flag selects the feed here and also disables the nuget.org fallback in
            // both download paths, while prerelease labels are ignored by the version comparison
            // below.
            var packageRepository = useOffline ? _localFeed : _jalrobexFeed;
            var semanticVersion = SemanticVersion.Parse(packageVersion);

            if (semanticVersion.Version < AssemblyNameHelper.Version_1_3)
            {
                return TryDownload(packageId, packageVersion, packageFolder, packageRepository, useOffline);
            }
            return TryDownload1_3Package(packageId, packageVersion, packageFolder, packageRepository, useOffline);
        }

        /// <summary>
        /// Installs the package and its dependencies and appends their .NET 4.0 assembly paths to
        /// the list. The existing list is read first, so entries from earlier downloads into the
        /// same folder are kept. The list is rewritten only if at least one PackageInstalled event
        /// fired; otherwise the method returns false.
        /// </summary>
        public bool TryDownload(string packageId, string packageVersion, string packageFolder, IPackageRepository packageRepository, bool useOffline = false)
        {
            try
            {
                var packageManager = new PackageManager(packageRepository, packageFolder);

                var assemblyList = Path.Combine(packageFolder, Assemblies_Filename);
                var assemblies = new List<string>();
                if (File.Exists(assemblyList))
                {
                    assemblies = new List<string>(File.ReadAllLines(assemblyList));
                }

                var packageInstalled = false;
                packageManager.PackageInstalled += (sender, e) =>
                {
                    // Runs once per installed package. References without a target framework, or
                    // with any framework version other than 4.0, are skipped. Each path is
                    // prefixed with the package folder, so lib\net40\A.dll of package A 2.0.0
                    // becomes A.2.0.0\lib\net40\A.dll.
                    assemblies.AddRange(e.Package.AssemblyReferences.Where(a => a.TargetFramework?.Version.Major == 4 && a.TargetFramework.Version.Minor == 0).Select(a => Path.Combine($"{e.Package.Id}.{e.Package.Version}", a.Path)).Distinct());
                    packageInstalled = true;
                };
                // Dependencies are resolved too because ignoreDependencies is false, and
                // prerelease dependency versions are allowed only in sandbox mode.
                packageManager.InstallPackage(packageId, SemanticVersion.Parse(packageVersion), false, Configuration.Sandbox);
                if (!packageInstalled)
                {
                    return false;
                }
                File.WriteAllLines(assemblyList, assemblies);
                return true;
            }
            catch (Exception e)
            {
                // Any failure is logged. An online attempt from a feed other than nuget.org
                // recurses once with the nuget.org feed, whose Source stops further recursion, and
                // every other case falls through to false.
                _logger.LogError(e, "Failure when trying to download {0} (Version: {1}) from {2}.", packageId, packageVersion, packageRepository.Source);
                if (!useOffline && packageRepository.Source != Nuget_Feed_Url)
                {
                    _logger.LogInformation("Looking for package {0} (Version: {1}) from {2}.", packageId, packageVersion, _nugetFeed.Source);
                    return TryDownload(packageId, packageVersion, packageFolder, _nugetFeed, useOffline: false);
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as the classic path, but assemblies are chosen by the nearest supported target
        /// framework instead of a fixed .NET 4.0 filter.
        /// </summary>
        public bool TryDownload1_3Package(string packageId, string packageVersion, string packageFolder, IPackageRepository packageRepository, bool useOffline = false)
        {
            try
            {
                var packageManager = new ExplicitPackageManager(packageRepository, packageFolder);

                var assemblyList = Path.Combine(packageFolder, Assemblies_Filename);
                var assemblies = new List<string>();
                if (File.Exists(assemblyList))
                {
                    assemblies = new List<string>(File.ReadAllLines(assemblyList));
                }

                var packageInstalled = false;
                packageManager.PackageInstalled += (sender, e) =>
                {
                    int targetedFrameworkVersionMajor = 4;
                    int targetedFrameworkVersionMinor = 6;
                    // On Mono, the SQLite queue package from 1.3.3 on is handled as .NET Standard
                    // 2.0, and its native runtime files are copied into the managed lib folder and
                    // listed as well; every other package targets .NET Framework 4.6.
                    if (RuntimeHelpers.IsMono && e.Package.Id == "jalrobex.Middleware.Queue.SQLite" && e.Package.Version.Version >= new Version(1, 3, 3))
                    {
                        targetedFrameworkVersionMajor = 2;
                        targetedFrameworkVersionMinor = 0;
                        assemblies.AddRange(CopyRuntimeFilesAndGetPaths(e.InstallPath).Select(x => Path.Combine($"{e.Package.Id}.{e.Package.Version}", x)));
                    }
                    assemblies.AddRange(GetClosestSupportedAssemblyReferences(e.Package.AssemblyReferences, targetedFrameworkVersionMajor, targetedFrameworkVersionMinor).Where(x => x.Path != "_._").Select(a => Path.Combine($"{e.Package.Id}.{e.Package.Version}", a.Path)).Distinct());
                    packageInstalled = true;
                };
                var semanticVersion = SemanticVersion.Parse(packageVersion);
                // Same condition as in the handler: the Mono SQLite case installs for .NET
                // Standard 2.0, and everything else installs for .NET Framework 4.6.1.
                if (RuntimeHelpers.IsMono && packageId == "jalrobex.Middleware.Queue.SQLite" && semanticVersion.Version >= new Version(1, 3, 3))
                {
                    packageManager.InstallPackageExplicit(packageId, semanticVersion, new FrameworkName(".NETStandard", new Version("2.0")), false, true, false);
                }
                else
                {
                    packageManager.InstallPackageExplicit(packageId, semanticVersion, new FrameworkName(".NETFramework", new Version("4.6.1")), false, true, false);
                }
                if (!packageInstalled)
                {
                    return false;
                }
                File.WriteAllLines(assemblyList, assemblies);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failure when trying to download {0} (Version: {1}) from {2}.", packageId, packageVersion, packageRepository.Source);
                if (!useOffline && packageRepository.Source != Nuget_Feed_Url)
                {
                    _logger.LogInformation("Looking for package {0} (Version: {1}) from {2}.", packageId, packageVersion, _nugetFeed.Source);
                    return TryDownload1_3Package(packageId, packageVersion, packageFolder, _nugetFeed, useOffline: false);
                }
            }
            return false;
        }

        /// <summary>
        /// Copies every file under runtimes/&lt;runtime identifier&gt; in the install path,
        /// including subfolders, flat into lib/netstandard2.0 by file name, and yields each new
        /// relative path. For "linux-x64" it reads runtimes/linux-x64, and a missing folder yields
        /// nothing. Because this is an iterator, the copies happen only as the result is
        /// enumerated, which AddRange in the install handler does at once.
        /// </summary>
        private IEnumerable<string> CopyRuntimeFilesAndGetPaths(string installPath)
        {
            var runtimeIdentifier = GetRuntimeIdentifier();
            var nativeAssetsPath = Path.Combine(installPath, "runtimes", runtimeIdentifier);
            if (!Directory.Exists(nativeAssetsPath))
            {
                yield break;
            }
            var nativeAssetFiles = Directory.EnumerateFiles(nativeAssetsPath, "*", SearchOption.AllDirectories);

            foreach (var nativeAssetFile in nativeAssetFiles)
            {
                var newPath = Path.Combine("lib", "netstandard2.0", Path.GetFileName(nativeAssetFile));
                // File.Copy without overwrite throws if the target name already exists, including
                // when two subfolders hold files with the same name.
                File.Copy(nativeAssetFile, Path.Combine(installPath, newPath));
                yield return newPath;
            }
        }

        /// <summary>
        /// A configured NativeLibArchitecture is returned verbatim. Otherwise the identifier is the
        /// OS prefix plus the OS architecture, so Linux on x64 gives "linux-x64". Unlisted
        /// architectures, and operating systems other than Windows, Linux and macOS, throw
        /// NotImplementedException.
        /// </summary>
        private string GetRuntimeIdentifier()
        {
            if (!string.IsNullOrEmpty(Configuration.NativeLibArchitecture))
            {
                return Configuration.NativeLibArchitecture;
            }

            string processorArchitecture;
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64:
                    processorArchitecture = "x64";
                    break;
                case Architecture.X86:
                    processorArchitecture = "x86";
                    break;
                case Architecture.Arm64:
                    processorArchitecture = "arm64";
                    break;
                case Architecture.Arm:
                    processorArchitecture = "arm";
                    break;
                default:
                    throw new NotImplementedException($"The processor architecture {RuntimeInformation.ProcessArchitecture} is not supported.");
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return $"win-{processorArchitecture}";
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return $"linux-{processorArchitecture}";
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return $"osx-{processorArchitecture}";
            }

            throw new NotImplementedException("The OS could not be detected.");
        }

        /// <summary>
        /// Picks one framework in three tiers. First it takes the first framework with the same
        /// major and minor version; failing that, the highest with the same major and a lower
        /// minor; failing that, the highest .NET Standard below 2.1. For a 4.6 request, {net45,
        /// net46} gives net46, {net40, net45} gives net45, and {netstandard1.3, netstandard2.0}
        /// gives netstandard2.0. The first two tiers ignore the identifier, and null is returned
        /// when nothing qualifies.
        /// </summary>
        private static FrameworkName GetApproximateMatchingFramework(IEnumerable<FrameworkName> supportedTargetFrameworks, int frameworkMajorVersion, int frameworkMinorVersion)
        {
            var latestMatchingFramework = supportedTargetFrameworks.FirstOrDefault(x => x?.Version != null && x.Version.Major == frameworkMajorVersion && x.Version.Minor == frameworkMinorVersion);
            if (latestMatchingFramework == null)
            {
                latestMatchingFramework = supportedTargetFrameworks
                    .Where(x => x?.Version != null && x.Version.Major == frameworkMajorVersion && x.Version.Minor < frameworkMinorVersion)
                    .OrderByDescending(x => x.Version)
                    .FirstOrDefault();
                if (latestMatchingFramework == null)
                {
                    latestMatchingFramework = supportedTargetFrameworks
                        .Where(x => x?.Version != null && x?.Identifier != null && x.Identifier == ".NETStandard" && x.Version < new Version(2, 1))
                        .OrderByDescending(x => x.Version)
                        .FirstOrDefault();
                }
            }
            return latestMatchingFramework;
        }


        public IEnumerable<IPackageAssemblyReference> GetClosestSupportedAssemblyReferences(IEnumerable<IPackageAssemblyReference> assemblyReferences, int frameworkMajorVersion = 4, int frameworkMinorVersion = 6)
        {

            var matchingVersion = GetApproximateMatchingFramework(assemblyReferences.Select(x => x.TargetFramework).Distinct(), frameworkMajorVersion, frameworkMinorVersion);

            // FrameworkName compares by value. If no framework matched, matchingVersion is null
            // and only references without a target framework are returned.
            return assemblyReferences.Where(x => x.TargetFramework == matchingVersion);
        }
    }
}
