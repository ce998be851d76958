/*
 * Brings up a cash box in two stages. Start installs the packages, then hosts each SCU, queue and
 * helper in a new AppDomain of its own, wires queue messages to the helpers and calls StartEnd on
 * them. Stop undoes this in reverse. Hosting failures are logged per package, so the lists hold
 * only what actually started, while _domains holds every domain that was created. Stop works from
 * those lists, which is why Program can call it after a failed Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.NutShell;
using jalrobex.service.launcher.PackageDownload;
using jalrobex.storage.serialization.V0;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace jalrobex.service.launcher
{
    /// <summary>
    /// Loads the cash box configuration, installs the packages it names into BaseBinPath and hosts
    /// each package in its own AppDomain: SCUs first, then queues, then helpers.
    /// </summary>
    public class ftService
    {
        private readonly ILogger<ftService> _logger;
        private readonly ILogger<PackageDownloader> _packageDownloaderLogger;
        /// <summary>
        /// Filled before the nutshell starts, so a domain whose start threw is still unloaded in
        /// Stop.
        /// </summary>
        private readonly List<AppDomain> _domains = new List<AppDomain>();
        /// <summary>
        /// Each of these lists gains an entry only after its start delegate has returned.
        /// </summary>
        private readonly List<SSCDNutShell> _sscds = new List<SSCDNutShell>();
        private readonly List<QueueNutShell> _queues = new List<QueueNutShell>();
        private readonly List<HelperNutShell> _helpers = new List<HelperNutShell>();

        public ftService(ILogger<ftService> logger, ILogger<PackageDownloader> packageDownloaderLogger)
        {
            _logger = logger;
            _packageDownloaderLogger = packageDownloaderLogger;
        }

        /// <summary>Throws when no cash box configuration is found.</summary>
        public void Start()
        {
            // Read from the static settings before any package download or domain opens a
            // connection.
            if (!Configuration.SSLValidation)
            {
                ConnectionHelpers.DisableSSLValidation();
            }
            var configuration = new Configuration();
            InstallPackages(configuration);

            foreach (var scu in configuration.Data.ftSignaturCreationDevices)
            {
                // A failure inside Host is logged there, and the loop moves on to the next SCU.
                Host(scu, _sscds, (nutShell, domain) => nutShell.Start(scu));
            }
            foreach (var queue in configuration.Data.ftQueues)
            {
                // Queues receive their configuration serialized as JSON, unlike SCUs and helpers.
                Host(queue, _queues, (nutShell, domain) => nutShell.Start(JsonConvert.SerializeObject(queue)));
            }
            foreach (var helper in configuration.Data.helpers)
            {
                Host(helper, _helpers, (nutShell, domain) => nutShell.Start(domain, helper));
            }
            // Built after all helpers have been hosted, so the array holds exactly the helpers
            // that started.
            var messageRelay = new MessageRelay(_helpers.ToArray());
            _queues.ForEach(queue => queue.Message += messageRelay.SendMessage);
            // Each StartEnd is wrapped on its own, so one failing helper does not keep the others
            // from finishing their start.
            _helpers.ForEach(helper => Try("StartEnd", helper.StartEnd));
            _logger.LogInformation("Started {0} SCUs, {1} queues and {2} helpers", _sscds.Count, _queues.Count, _helpers.Count);
        }

        public void Stop()
        {
            // Every helper gets StopBegin before any nutshell is stopped. The stops then run
            // helpers, queues and SCUs, the reverse of the start order.
            _helpers.ForEach(helper => Try("StopBegin", helper.StopBegin));
            foreach (var nutShell in _helpers.Cast<NutShell.NutShell>().Concat(_queues).Concat(_sscds))
            {
                Try("Stop", nutShell.Stop);
            }
            // Domains are unloaded only after every Stop has been tried, and each unload failure
            // is logged separately.
            _domains.ForEach(domain => Try("Unload", () => AppDomain.Unload(domain)));
            _logger.LogInformation("Stopped");
        }

        private void InstallPackages(Configuration configuration)
        {
            if (!Configuration.UseOffline)
            {
                PackageDownloader.InitializeCredentialProvider();
            }
            var packageDownloader = new PackageDownloader(_packageDownloaderLogger, Path.Combine(Path.GetDirectoryName(Configuration.GetEntryAssembly().Location), "packages"), Configuration.PackagesUrl, Configuration.Sandbox);
            // SCUs, queues and helpers are checked in one pass; a package named twice is skipped
            // the second time unless UpdatePackage is set, because its folder then exists.
            var packages = configuration.Data.ftSignaturCreationDevices.Concat(configuration.Data.ftQueues).Concat(configuration.Data.helpers);
            foreach (var package in packages)
            {
                var installPath = Path.Combine(Configuration.BaseBinPath, $"{package.Package}.{package.Version}");
                // For example, package Foo at version 1.2.3 maps to BaseBinPath/Foo.1.2.3; an
                // existing folder means no download unless UpdatePackage is set.
                if (!configuration.UpdatePackage && Directory.Exists(installPath))
                {
                    continue;
                }
                // When the download fails, an existing folder counts as installed. Otherwise only
                // an error is logged, and Start still tries to host the package.
                if (packageDownloader.TryDownload(package.Package, package.Version, Configuration.BaseBinPath, Configuration.UseOffline))
                {
                    _logger.LogInformation("Installed package {0} {1} into {2}", package.Package, package.Version, installPath);
                }
                else if (Directory.Exists(installPath))
                {
                    _logger.LogInformation("Package {0} {1} is already installed", package.Package, package.Version);
                }
                else
                {
                    _logger.LogError("Could not install package {0} {1}", package.Package, package.Version);
                }
            }
            // Runs even when some packages could not be installed.
            configuration.SaveToFallback();
            _logger.LogEvent(LogEvents.ConfigurationState, "Cash box {0}: configuration TimeStamp {1}, packages updated {2}, {3} SCUs, {4} queues, {5} helpers",
                Configuration.CashBoxId, configuration.Data.TimeStamp, configuration.UpdatePackage, configuration.Data.ftSignaturCreationDevices.Length, configuration.Data.ftQueues.Length, configuration.Data.helpers.Length);
        }

        private void Host<T>(PackageConfiguration package, List<T> started, Action<T, AppDomain> start) where T : NutShell.NutShell
        {
            try
            {
                var domain = CreateDomain(package);
                _domains.Add(domain);
                // The nutshell type is created by full name from the launcher's own assembly
                // inside the new domain.
                var nutShell = (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
                // If start throws, the nutshell is not added to started, so Stop never calls Stop
                // on it.
                start(nutShell, domain);
                started.Add(nutShell);
                _logger.LogInformation("Started {0} {1} ({2})", package.Package, package.Version, package.Id);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Could not start {0} {1} ({2})", package.Package, package.Version, package.Id);
            }
        }

        /// <summary>
        /// A domain holding every data slot that AppDomainSettings and the nutshells read, resolving the
        /// package assemblies listed in BaseBinPath's assemblies.txt, with the proxy set up.
        /// </summary>
        private static AppDomain CreateDomain(PackageConfiguration package)
        {
            var assemblyList = Path.Combine(Configuration.BaseBinPath, PackageDownloader.Assemblies_Filename);
            // Each line of assemblies.txt is taken relative to BaseBinPath and made absolute. A
            // missing list gives an empty array, so the resolver then finds only assemblies that
            // are already loaded.
            var assemblyFiles = File.Exists(assemblyList) ? File.ReadAllLines(assemblyList).Select(a => Path.GetFullPath(Path.Combine(Configuration.BaseBinPath, a))).ToArray() : new string[0];

            // The new domain copies this domain's setup information, including its base directory
            // and configuration file.
            var domain = AppDomain.CreateDomain($"{package.Package} {package.Id}", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("Package", package.Package);
            domain.SetData("Version", package.Version);
            domain.SetData("CashBoxId", Configuration.CashBoxId);
            domain.SetData("RunTest", Configuration.RunTest);
            domain.SetData("Sandbox", Configuration.Sandbox);
            domain.SetData("UseOffline", Configuration.UseOffline);
            domain.SetData("TelemetryOptOut", Configuration.TelemetryOptOut);
            domain.SetData("ServiceFolder", Configuration.ServiceFolder);
            domain.SetData("LogFile", Configuration.LogFile);
            domain.SetData("Verbosity", Configuration.Verbosity);
            domain.SetData("ScuTimeout", Configuration.ScuTimeout);
            domain.SetData("SSLRootCertificatePath", Configuration.SSLRootCertificatePath);
            domain.SetData("SSLServerKeyFilePath", Configuration.SSLServerKeyFilePath);
            domain.SetData("SSLServerChaineFilePath", Configuration.SSLServerChaineFilePath);
            domain.SetData("Proxy", Configuration.Proxy);
            // AssemblyFiles must be stored before DoCallBack, because SetupDomain reads it inside
            // the new domain.
            domain.SetData("AssemblyFiles", assemblyFiles);
            // SetupDomain is static, so the callback runs in the new domain without marshalling an
            // ftService instance.
            domain.DoCallBack(SetupDomain);
            return domain;
        }

        private static void SetupDomain()
        {
            var assemblyFiles = (string[])AppDomain.CurrentDomain.GetData("AssemblyFiles");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // An assembly already loaded by file (ReflectionHelpers) is handed out again, not loaded twice.
                var name = new AssemblyName(args.Name).Name;
                // Matches on simple name only; a loaded assembly of any version is returned.
                var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                if (loaded != null)
                {
                    return loaded;
                }
                // Compares the file name without extension, ignoring case, so a request for
                // Foo.Bar with any version matches the file Foo.Bar.dll.
                var file = assemblyFiles.FirstOrDefault(a => string.Equals(Path.GetFileNameWithoutExtension(a), name, StringComparison.OrdinalIgnoreCase));
                // Returning null lets the runtime report its usual load failure.
                return file == null ? null : Assembly.LoadFrom(file);
            };
            ConnectionHelpers.SetupProxy();
        }

        /// <summary>
        /// Hands each message a queue raises on to every helper. It crosses into the queue's domain by value,
        /// holding proxies of the helpers, so a message goes from the queue's domain straight to theirs.
        /// </summary>
        [Serializable]
        private class MessageRelay
        {
            /// <summary>
            /// The helpers are called in array order. An exception from one helper skips the rest
            /// and propagates to the queue that raised the message.
            /// </summary>
            private readonly HelperNutShell[] _helpers;

            public MessageRelay(HelperNutShell[] helpers)
            {
                _helpers = helpers;
            }

            public void SendMessage(string jsonMessage)
            {
                foreach (var helper in _helpers)
                {
                    helper.SendMessage(jsonMessage);
                }
            }
        }

        /// <summary>
        /// Logs the failure under the step name and swallows it, so shutdown and startup sequences
        /// keep going.
        /// </summary>
        private void Try(string step, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "{0} failed", step);
            }
        }
    }
}
