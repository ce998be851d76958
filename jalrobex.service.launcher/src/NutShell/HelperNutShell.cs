/*
 * Runs one helper package for the launcher and relays lifecycle calls and JSON messages to it.
 * Start picks the hosting route from the package version. Below 1.3.1 the helper is created in the
 * given AppDomain by type name and initialized directly. Otherwise the package's
 * IMiddlewareBootstrapper registers it into the shared service collection and it is resolved as
 * IHelper. At most one of the two helper fields is set, and the later methods use null-conditional
 * calls, so they reach whichever helper exists and do nothing before a successful Start.
 */
using System;
using jalrobex.Middleware.Abstractions;
using Microsoft.Extensions.Logging;
using jalrobex.service.launcher.Helpers;
using jalrobex.service.launcher.Extensions;
using jalrobex.service.launcher.NutShell.Bootstrapping;
using Microsoft.Extensions.DependencyInjection;

namespace jalrobex.service.launcher.NutShell
{
    public class HelperNutShell : NutShell
    {
        private Guid _id;
        private Ihelper _helper;
        private IHelper _helper_1_3_1;
        private IServiceCollection _serviceCollection;

        public HelperNutShell()
        {
            _serviceCollection = CreateServiceCollection();
            // The logger comes from a provider built before Start adds any package registrations;
            // later steps build fresh providers from the same collection.
            Logger = _serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<HelperNutShell>>();
        }

        public void Start(AppDomain appDomain, jalrobex.storage.serialization.V0.PackageConfiguration configuration)
        {
            try
            {
                _id = configuration.Id;

                Logger.LogInformation("Create {0} {1}", "Helper", _id);

                // Only the numeric part is compared, so a prerelease such as "1.3.0-beta" counts
                // as 1.3.0 and takes the legacy route, while "1.3.1" takes the bootstrapper route.
                var semanticVersion = NuGet.SemanticVersion.Parse(configuration.Version);
                if (semanticVersion.Version < new Version(1, 3, 1))
                {
                    AI.Setup(_serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<ftService>>());
                    var dllName = AssemblyNameHelper.GetAssemblyNameByVersion(configuration.Version, configuration.Package);
                    // The package id is also used as the full type name to create, and the cast
                    // throws if the created object isn't a baseHelper.
                    var helper = (baseHelper) appDomain.CreateInstanceAndUnwrap(dllName, configuration.Package);
                    _helper = helper;
                    helper.Init(configuration.Configuration);
                    helper.StartBegin();
                }
                else
                {
                    // Registered before ConfigureServices and the provider build, so the resolved
                    // helper can take the POS client factory as a dependency.
                    _serviceCollection.AddSingleton<IClientFactory<ifPOS.v1.IPOS>, POSClientFactory>();

                    var middlewareBootstrapper = (IMiddlewareBootstrapper) Activator.CreateInstance(ReflectionHelpers.GetTypeThatInheritsInterfaceFromPackage<IMiddlewareBootstrapper>(configuration.Package));
                    middlewareBootstrapper.Id = configuration.Id;
                    middlewareBootstrapper.Configuration = configuration.Configuration;
                    middlewareBootstrapper.ConfigureServices(_serviceCollection);
                    var helper = _serviceCollection.BuildServiceProvider().GetRequiredService<IHelper>();
                    helper.StartBegin();
                    _helper_1_3_1 = helper;
                }
            }
            catch (AggregateException aggregateException)
            {
                foreach (var e in aggregateException.InnerExceptions)
                {
                    Logger.LogError(e, "Error when trying to setup {0} {1} ({2}) with id {3}", "Helper", configuration.Package, configuration.Version,
                        configuration.Id);
                }
                throw;
            }
        }
            

        public void SendMessage(string jsonMessage)
        {
            _helper?.Message(jsonMessage);
            _helper_1_3_1?.Message(jsonMessage);
        }

        public void StartEnd()
        {
            Logger.LogInformation("StartEnd {0} {1}", "Helper", _id);
            _helper?.StartEnd();
            _helper_1_3_1?.StartEnd();
        }

        public void StopBegin()
        {
            Logger.LogInformation("StopBegin {0} {1}", "Helper", _id);
            // The "UseOffline" AppDomain data slot must hold a bool, because unboxing a missing
            // value throws.
            _serviceCollection?.FlushAppInsightsLogging((bool) AppDomain.CurrentDomain.GetData("UseOffline"));
            _helper?.StopBegin();
            _helper_1_3_1?.StopBegin();
        }

        public override void Stop()
        {
            Logger.LogInformation("Stop {0} {1}", "Helper", _id);
            _serviceCollection?.FlushAppInsightsLogging((bool)AppDomain.CurrentDomain.GetData("UseOffline"));
            _helper?.StopEnd();
            _helper_1_3_1?.StopEnd();
        }
    }
}
