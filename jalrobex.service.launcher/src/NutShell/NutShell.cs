/*
 * Serves as a base for objects that are called across AppDomain boundaries through .NET Remoting.
 * It sends JSON messages to subscribers asynchronously and builds a logging service collection
 * from settings stored on the current AppDomain. Dispose, or the finalizer, runs Dispose(bool)
 * once, and that disconnects this object and any nested remoted objects. InitializeLifetimeService
 * returns null so the remoting lease never expires.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using jalrobex.service.launcher.Constants;
using jalrobex.service.launcher.Extensions;
using System.Collections.Generic;
using Microsoft.Extensions.Logging.ApplicationInsights;
using System.Runtime.Remoting;

namespace jalrobex.service.launcher.NutShell
{
    public abstract class NutShell : MarshalByRefObject, IDisposable
    {
        protected ILogger Logger { get; set; }
        bool _disposed;
        private readonly ILogger _logger;

        public event Action<string> Message;
        protected virtual void OnMessage(string jsonMessage)
        {
            // BeginInvoke runs the handlers on a thread-pool thread so the caller does not wait.
            // The delegate is passed as async state so the callback can call EndInvoke on it,
            // which rethrows any handler exception into the catch below for logging.
            Message?.BeginInvoke(jsonMessage, new AsyncCallback(result =>
            {
                try
                {
                    var handler = result.AsyncState as Action<string>;
                    handler.EndInvoke(result);
                    if (!result.CompletedSynchronously && !result.IsCompleted)
                    {
                        throw new Exception("OnMessage not completed");
                    }
                }
                catch (Exception ex)
                {
                    (_logger ?? Logger)?.LogError(ex, "Error in OnMessage");
                }
            }), Message);
        }

        public abstract void Stop();

        /// <summary>
        /// Subclasses yield the further remoted objects that must be disconnected together with
        /// this one; by default there are none.
        /// </summary>
        protected virtual IEnumerable<MarshalByRefObject> NestedMarshalByRefObjects { get { yield break; } }

        ~NutShell()
        {
            Dispose(false);
        }

        void Disconnect()
        {
            // Disconnect stops remote clients from reaching this object.
            RemotingServices.Disconnect(this);
            foreach (var marshalByRefObject in NestedMarshalByRefObjects)
            {
                RemotingServices.Disconnect(marshalByRefObject);
            }
        }

        // Avoid remoting object lifetime issues.
        public sealed override object InitializeLifetimeService() => null;

        // Dependency Injection
        protected IServiceCollection CreateServiceCollection()
        {
            // Each key must have been set by the hosting domain; a missing key yields null, and
            // unboxing null to bool, Guid or LogLevel throws.
            var sandbox = (bool)AppDomain.CurrentDomain.GetData("Sandbox");
            var useOffline = (bool)AppDomain.CurrentDomain.GetData("UseOffline");
            var package = (string)AppDomain.CurrentDomain.GetData("Package");
            var version = (string)AppDomain.CurrentDomain.GetData("Version");
            var cashBoxId = (Guid)AppDomain.CurrentDomain.GetData("CashBoxId");
            var serviceFolder = (string)AppDomain.CurrentDomain.GetData("ServiceFolder");
            var verbosity = (LogLevel)AppDomain.CurrentDomain.GetData("Verbosity");
            var logFile = (string)AppDomain.CurrentDomain.GetData("LogFile");

            var telemetryOptOut = (bool)AppDomain.CurrentDomain.GetData("TelemetryOptOut");

            var services = new ServiceCollection();
            // The sandbox flag selects which instrumentation key is used.
            return services.AddAppInsightsLogging(AppInsightsConstants.GetInstrumentationKey(sandbox), package, version, cashBoxId, serviceFolder, verbosity, useOffline, logFile, telemetryOptOut);
        }

        // in order to support use statements
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard turns repeated Dispose calls into no-ops.
            if (_disposed)
            {
                return;
            }
            Disconnect();
            _disposed = true;
        }
    }
}
