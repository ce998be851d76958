/*
 * Hosts one queue package: Start deserializes its JSON configuration, adds an OnMessage callback
 * to the package settings, builds the POS instance and passes it to HostingHelper to be exposed as
 * a service. GetPosInstance chooses among three routes by package version. Versions below
 * AssemblyNameHelper.Version_1_3 use direct reflection, versions below 1.3.1 use the package's
 * PosBootstrapper factory, and from 1.3.1 on the package registers through IMiddlewareBootstrapper
 * and is resolved from DI. Everything disposable produced by Start is collected so Stop can
 * release it after flushing telemetry.
 */
using System;
using System.Collections.Generic;
using jalrobex.ifPOS.v1;
using System.ServiceModel;
using Microsoft.Extensions.Logging;
using jalrobex.Middleware.Abstractions;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.Extensions;
using jalrobex.service.launcher.NutShell.Bootstrapping;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using jalrobex.storage.serialization.V0;

namespace jalrobex.service.launcher.NutShell
{
    public class QueueNutShell : NutShell
    {
        private Guid _id;
        private IServiceCollection _serviceCollection;

        /// <summary>
        /// Start fills this with the hosting disposables first and the instance last; Stop disposes
        /// them in that order, and an exception from one Dispose ends the loop.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public QueueNutShell()
        {
            _serviceCollection = CreateServiceCollection();
            Logger = _serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<QueueNutShell>>();
        }

        public void Start(string configurationJson)
        {
            // Deserialized outside the try, so malformed JSON propagates without the
            // package-specific error log below.
            PackageConfiguration configuration = JsonConvert.DeserializeObject<PackageConfiguration>(configurationJson);
            try
            {
                _id = configuration.Id;
                Logger.LogInformation("Create {0} {1}", "Queue", _id);

                // Added before the instance is created, so the package receives the callback
                // together with its other settings.
                configuration.Configuration.Add("OnMessage", new Action<string>(OnMessage));

                var instance = GetPosInstance(configuration);
                _disposables.AddRange(HostingHelper.SetupServiceForObject(configuration, instance, _serviceCollection));
                if (instance is IDisposable disposable)
                {
                    _disposables.Add(disposable);
                }
            }
            catch (AggregateException aggregateException)
            {
                foreach (var e in aggregateException.InnerExceptions)
                {
                    Logger.LogError(e, "Error when trying to setup {0} {1} ({2}) with id {3}", "Queue", configuration.Package, configuration.Version,
                        configuration.Id);
                }
                throw;
            }
        }

        private object GetPosInstance(PackageConfiguration config)
        {
            if (NuGet.SemanticVersion.Parse(config.Version).Version < AssemblyNameHelper.Version_1_3)
            {
                AI.Setup(_serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<ftService>>());
                // The worker type is looked up by namespace and name inside the package and
                // constructed with the id and the configuration settings.
                return Activator.CreateInstance(ReflectionHelpers.GetTypeFromPackage("jalrobex.service.worker", "IPOS", config.Package), config.Id, config.Configuration);
            }
            else if (NuGet.SemanticVersion.Parse(config.Version).Version < new Version(1, 3, 1))
            {
                var bootstrapper = ReflectionHelpers.GetTypeFromPackage("PosBootstrapper", config.Package);
                var bootstrapperInstance = Activator.CreateInstance(bootstrapper);
                var task = bootstrapper.GetMethod("CreatePosInstanceAsync").Invoke(bootstrapperInstance, new object[]
                {
                    config.Id,
                    config.Configuration
                });
                // Reading Result blocks until the CreatePosInstanceAsync task completes, then
                // yields the created instance.
                return task.GetType().GetProperty("Result").GetValue(task);
            }
            else
            {
                // Both SSCD client factories are registered before ConfigureServices and the
                // provider build, so the resolved IPOS can depend on them.
                _serviceCollection.AddSingleton<IClientFactory<IDESSCD>, DESSCDClientFactory>();
                _serviceCollection.AddSingleton<IClientFactory<IMESSCD>, MESSCDClientFactory>();

                var middlewareBootstrapper = (IMiddlewareBootstrapper) Activator.CreateInstance(ReflectionHelpers.GetTypeThatInheritsInterfaceFromPackage<IMiddlewareBootstrapper>(config.Package));
                middlewareBootstrapper.Id = config.Id;
                middlewareBootstrapper.Configuration = config.Configuration;
                middlewareBootstrapper.ConfigureServices(_serviceCollection);

                return _serviceCollection.BuildServiceProvider().GetRequiredService<IPOS>();
            }
        }

        public override void Stop()
        {
            Logger.LogInformation("Stop {0} {1}", "Queue", _id);
            _serviceCollection?.FlushAppInsightsLogging((bool)AppDomain.CurrentDomain.GetData("UseOffline"));
            _disposables.ForEach(n=>n.Dispose());
        }
    }
}
