/*
 * Downloads and installs NuGet packages into a folder, and keeps a text file there that lists the
 * .NET 4.0 assembly paths of every package installed. The first TryDownload overload picks a
 * source. In offline mode it is the entry assembly's folder. Otherwise it is the configured
 * packages feed, whose getter first writes proxy settings and sets a process-wide credential
 * provider. The second overload installs from the chosen repository. On any exception it tries
 * once more against the public nuget.org feed, unless it is offline or already on that feed.
 */
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using NuGet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;

namespace jalrobex.service.launcher
{
    public class Package
    {
        /// <summary>
        /// Repository sources are compared with this exact string, so that a failure on the public
        /// feed returns false instead of falling back again.
        /// </summary>
        const string nugetFeedUrl = "https://www.nuget.org/api/v2/";
        /// <summary>
        /// The list file holds one assembly path per line, relative to the package folder;
        /// TryDownload reads it before installing and rewrites it afterwards.
        /// </summary>
        public const string assembliesFilename = "assemblies.txt";
        static TelemetryClient telemetryClient = new TelemetryClient();
        
        static void InitializeCredentialProvider()
        {
            // We want to use the credentials provided by the user, so we initialize the SettingsCredentialProvider with a provider that
            // simply returns the cashBoxId/access token (see the definition of the PackageCredentialProvider below).
            // This provider will be passed the appropriate proxy URL by the SettingsCredentialProvider.            
            var settings = NuGet.Settings.LoadDefaultSettings(null, null, null);
            // Diagnostic only: records which repository path the loaded NuGet settings resolve to.
            telemetryClient.TrackTrace(string.Format("nuget.config: {0}", settings.GetRepositoryPath()));
            if (Configuration.ProxyAddress != null)
            {
                // The final true on the password entry sets NuGet's encryption flag, so the
                // password is not stored as plain text.
                settings.SetConfigValue("http_proxy", Configuration.ProxyAddress, false);
                if (Configuration.ProxyUsername != null)
                {
                    settings.SetConfigValue("http_proxy.user", Configuration.ProxyUsername, false);
                    settings.SetConfigValue("http_proxy.password", Configuration.ProxyPassword, true);
                }
            }
            else
            {
                // Without a configured proxy, any earlier proxy entries are removed so they don't
                // carry over into later requests.
                settings.DeleteConfigValue("http_proxy");
                settings.DeleteConfigValue("http_proxy.user");
                settings.DeleteConfigValue("http_proxy.password");
            }
            var packageSourceProvider = new PackageSourceProvider(settings);            
            // This is a static property, so the credentials apply to every NuGet HTTP request in
            // the process, not only to this feed.
            HttpClient.DefaultCredentialProvider = new SettingsCredentialProvider(new PackageCredentialProvider(), packageSourceProvider);            
        }

        /// <summary>
        /// Each read re-applies the proxy and credential setup and builds a new repository. The URL
        /// is PackagesUrl plus "nuget/", so a PackagesUrl of "X/" gives "X/nuget/".
        /// </summary>
        public IPackageRepository jalrobexFeed { get { InitializeCredentialProvider(); return PackageRepositoryFactory.Default.CreateRepository(String.Format("{0}nuget/", Configuration.PackagesUrl)); } }
        public IPackageRepository nugetFeed { get { return PackageRepositoryFactory.Default.CreateRepository(nugetFeedUrl); } }
        public IPackageRepository localFeed { get { return PackageRepositoryFactory.Default.CreateRepository(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)); } }        

        internal class PackageCredentialProvider: ICredentialProvider
        {
            /// <summary>
            /// Ignores every argument and always returns the cash box id and access token from
            /// Configuration.
            /// </summary>
            public ICredentials GetCredentials(Uri uri, IWebProxy proxy, CredentialType credentialType, bool retrying)
            {
                return new NetworkCredential(Configuration.CashBoxId.ToString(), Configuration.AccessToken);
            }
        }
        public bool TryDownload(string packageId, string packageVersion, string packageFolder, bool useOffline = false)
        {
            if (useOffline)
            {
                // Passing true keeps the catch block below from falling back to nuget.org when the
                // local install fails.
                return TryDownload(packageId, packageVersion, packageFolder, localFeed, true);
            }
            else
            {
                return TryDownload(packageId, packageVersion, packageFolder, jalrobexFeed);
            }
        }

        public bool TryDownload(string packageId, string packageVersion, string packageFolder, IPackageRepository packageRepository, bool useOffline = false)
        { 
            try
            {
                var packageManager = new PackageManager(packageRepository, packageFolder);
                
                var listPath = Path.Combine(packageFolder, assembliesFilename);
                var assemblies = new List<string>();
                if (File.Exists(listPath))
                {
                    assemblies = new List<string>(File.ReadAllLines(listPath));                    
                }
                
                bool packageInstalled = false;
                // Runs for each package the manager installs. It keeps only references that target
                // framework 4.0 and prefixes each with the package folder name; package Foo 1.2.0
                // with lib\net40\Foo.dll adds "Foo.1.2.0\lib\net40\Foo.dll". References with no
                // target framework are dropped by the null-conditional.
                packageManager.PackageInstalled += (object sender, PackageOperationEventArgs e) =>
                {
                    assemblies.AddRange(e.Package.AssemblyReferences.Where(a => a.TargetFramework?.Version.Major == 4 && a.TargetFramework.Version.Minor == 0).Select(a => Path.Combine(String.Format("{0}.{1}", e.Package.Id, e.Package.Version), a.Path)).Distinct<string>());
                    packageInstalled = true;
                };
                // false means dependencies are also installed; Configuration.Sandbox is passed as
                // the allow-prerelease flag.
                packageManager.InstallPackage(packageId, SemanticVersion.Parse(packageVersion), false, Configuration.Sandbox);
                // If no PackageInstalled event fired, the method returns false and leaves the list
                // file as it was.
                if (!packageInstalled)
                {
                    return false;
                }
                File.WriteAllLines(listPath, assemblies);
                return true;
            }
            catch (Exception exception)
            {
                telemetryClient.TrackException(exception);
                // One fallback only: the nested call's own catch sees the nuget.org source and
                // returns false.
                if (!useOffline && packageRepository.Source != nugetFeedUrl)
                {
                    telemetryClient.TrackTrace(String.Format("Looking for Package {0}, Version {1} @ {2}", packageId, packageVersion, nugetFeed.Source));
                    return TryDownload(packageId, packageVersion, packageFolder, nugetFeed);
                }
                return false;
            }
        }
    }
}
