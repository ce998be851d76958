/*
 * Starts one signature creation device from a package description and tears it down again. Start
 * registers a message callback in the configuration, then GetSSCDInstance loads the device type
 * from the package. It uses one of three routes, depending on what the package contains and its
 * version. The instance is then hosted through HostingHelper. The hosted services, and the
 * instance itself when it is disposable, are collected so that Stop can dispose them.
 */
using System;
using System.Collections.Generic;
using jalrobex.ifPOS.v1.me;
using jalrobex.Middleware.Abstractions;
using jalrobex.service.launcher.Extensions;
using jalrobex.service.launcher.Helpers;
using jalrobex.storage.serialization.V0;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NuGet;

namespace jalrobex.service.launcher.NutShell
{
    public class SSCDNutShell : NutShell
    {
        private Guid _id; 
        /// <summary>
        /// Shared by the logger, the bootstrapper's registrations and the hosting. Each
        /// BuildServiceProvider call builds a fresh provider from whatever is registered at that
        /// moment.
        /// </summary>
        private IServiceCollection _serviceCollection;
        private readonly List<IDisposable> _sscdServiceInstances = new List<IDisposable>();

        public SSCDNutShell()
        {
            _serviceCollection = CreateServiceCollection();
            Logger = _serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<SSCDNutShell>>();
        }

        public void Start(PackageConfiguration configuration)
        {
            _id = configuration.Id;
            Logger.LogInformation("Create {0} {1}", "SecureSignaturCreationDevice", _id);
            configuration.Configuration.Add("OnMessage", new Action<string>(OnMessage));
            try
            {
                var instance = GetSSCDInstance(configuration);

                _serviceCollection.BuildServiceProvider().GetRequiredService<ILoggerFactory>();

                _sscdServiceInstances.AddRange(HostingHelper.SetupServiceForObject(configuration, instance, _serviceCollection));

                var instanceDisposable = instance as IDisposable;
                if (instanceDisposable != null)
                {
                    _sscdServiceInstances.Add(instanceDisposable);
                }
            }
            catch (AggregateException ex)
            {
                foreach (var innerException in ex.InnerExceptions)
                {
                    Logger.LogError(innerException, "Error when trying to setup {0} {1} ({2}) with id {3}", "SecureSignaturCreationDevice", configuration.Package, configuration.Version, configuration.Id);
                }
                throw;
            }
        }

        private object GetSSCDInstance(PackageConfiguration config)
        {
            // First route: a type named like the package, or one implementing an interface named
            // IATSSCD, is created directly with the configuration.
            var sscdType = ReflectionHelpers.GetTypeFromPackage(config.Package, "IATSSCD", config.Package);

            if (sscdType != null)
            {
                AI.Setup(_serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<ftService>>());

                return Activator.CreateInstance(sscdType, config.Configuration);
            }

            // Second route, for versions below 1.3.1. For example, "1.3.0" looks up the IDESSCD
            // interface, while "1.3.1" skips to the bootstrapper.
            var sem = SemanticVersion.Parse(config.Version);
            if (sem.Version < new Version(1, 3, 1))
            {
                sscdType = ReflectionHelpers.GetTypeFromPackage(config.Package, "IDESSCD", config.Package);
                if (sscdType == null)
                {
                    throw new NotSupportedException($"{sscdType} is not a supported SSCD type");
                }

                return Activator.CreateInstance(sscdType, config.Configuration);
            }

            // Third route: the package's IMiddlewareBootstrapper registers its services into the
            // shared collection, and the device is then resolved by package-name prefix.
            var bootstrapper = (IMiddlewareBootstrapper) Activator.CreateInstance(ReflectionHelpers.GetTypeThatInheritsInterfaceFromPackage<IMiddlewareBootstrapper>(config.Package));
            bootstrapper.Id = config.Id;
            bootstrapper.Configuration = config.Configuration;
            bootstrapper.ConfigureServices(_serviceCollection);

            if (config.Package.StartsWith("jalrobex.Middleware.SCU.DE."))
            {
                return _serviceCollection.BuildServiceProvider().GetRequiredService<jalrobex.ifPOS.v1.de.IDESSCD>();
            }
            if (config.Package.StartsWith("jalrobex.Middleware.SCU.ME."))
            {
                return _serviceCollection.BuildServiceProvider().GetRequiredService<jalrobex.ifPOS.v1.me.IMESSCD>();
            }

            throw new NotImplementedException($"The SCU package {config.Package} is not supported.");
        }

        public override void Stop()
        {
            Logger.LogInformation("Stop {0} {1}", "SecureSignaturCreationDevice", _id);
            _serviceCollection?.FlushAppInsightsLogging((bool)AppDomain.CurrentDomain.GetData("UseOffline"));
            // Disposal follows the order of collection: hosted services first, then the instance.
            _sscdServiceInstances.ForEach(item => item.Dispose());
        }
    }
}
