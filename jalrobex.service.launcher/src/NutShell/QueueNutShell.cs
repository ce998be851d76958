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

        private readonly List<IDisposable> _nutShells = new List<IDisposable>();

        public QueueNutShell()
        {
            _serviceCollection = CreateServiceCollection();
            Logger = _serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<QueueNutShell>>();
        }

        public void Start(string config)
        {
            PackageConfiguration messageObject = JsonConvert.DeserializeObject<PackageConfiguration>(config);
            try
            {
                _id = messageObject.Id;
                Logger.LogInformation("Create {0} {1}", "Queue", _id);

                messageObject.Configuration.Add("OnMessage", new Action<string>(OnMessage));

                var instance = GetPosInstance(messageObject);
                _nutShells.AddRange(HostingHelper.SetupServiceForObject(messageObject, instance, _serviceCollection));
                if (instance is IDisposable disposable)
                {
                    _nutShells.Add(disposable);
                }
            }
            catch (AggregateException aggregateException)
            {
                foreach (var e in aggregateException.InnerExceptions)
                {
                    Logger.LogError(e, "Error when trying to setup {0} {1} ({2}) with id {3}", "Queue", messageObject.Package, messageObject.Version,
                        messageObject.Id);
                }
                throw;
            }
        }

        private object GetPosInstance(PackageConfiguration config)
        {
            if (NuGet.SemanticVersion.Parse(config.Version).Version < new Version(1, 3))
            {
                AI.Setup(_serviceCollection.BuildServiceProvider().GetRequiredService<ILogger<ftService>>());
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
                return task.GetType().GetProperty("Result").GetValue(task);
            }
            else
            {
                _serviceCollection.AddSingleton<IClientFactory<IDESSCD>, DESSCDClientFactory>();
                _serviceCollection.AddSingleton<IClientFactory<IMESSCD>, MESSCDClientFactory>();

                var middlewareBootstrapper = (IMiddlewareBootstrapper) Activator.CreateInstance(ReflectionHelpers.GetTypeThatInheritsInterfaceFromPackage<IMiddlewareBootstrapper>(config.Package));
                middlewareBootstrapper.Id = config.Id;
                middlewareBootstrapper.Configuration = config.Configuration;
                middlewareBootstrapper.ConfigureServices(_serviceCollection);

                var helperClass = _serviceCollection.BuildServiceProvider().GetRequiredService<IPOS>();
                return helperClass;
            }
        }

        public override void Stop()
        {
            Logger.LogInformation("Stop {0} {1}", "Queue", _id);
            _serviceCollection?.FlushAppInsightsLogging((bool)AppDomain.CurrentDomain.GetData("UseOffline"));
            _nutShells.ForEach(n=>n.Dispose());
        }
    }
}
