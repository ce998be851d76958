using System;
using System.IO;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Extensions.Logging;

namespace jalrobex.service.launcher.Extensions
{
    public static class ServiceCollectionExtensions
    {
        private const string OutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Package}: {Message:lj}{NewLine}{Exception}";

        /// <summary>
        /// Logs through Serilog, which also becomes this domain's static logger, to the console and to
        /// logFile, or without one to a daily file under the service folder's "logs", at verbosity.
        /// Application Insights gets the log only when neither offline nor opted out.
        /// </summary>
        public static IServiceCollection AddAppInsightsLogging(this IServiceCollection services, string instrumentationKey, string package, string version, Guid cashBoxId, string serviceFolder, LogLevel verbosity, bool useOffline, string logFile, bool telemetryOptOut)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(LevelConvert.ToSerilogLevel(verbosity))
                .Enrich.WithProperty("Package", package ?? "jalrobex.service.launcher")
                .Enrich.WithProperty("Version", version)
                .Enrich.WithProperty("CashBoxId", cashBoxId)
                .WriteTo.Console(outputTemplate: OutputTemplate)
                .WriteTo.File(logFile ?? Path.Combine(serviceFolder, "logs", "log-.txt"), outputTemplate: OutputTemplate, shared: true,
                    rollingInterval: logFile == null ? RollingInterval.Day : RollingInterval.Infinite)
                .CreateLogger();

            // One telemetry configuration for every provider built from these services, so that a
            // flush reaches the channel the log writes to.
            var telemetryConfiguration = new TelemetryConfiguration(instrumentationKey) { DisableTelemetry = useOffline || telemetryOptOut };
            services.AddSingleton<IOptions<TelemetryConfiguration>>(Options.Create(telemetryConfiguration));
            services.AddLogging(builder =>
            {
                builder.SetMinimumLevel(verbosity);
                builder.AddSerilog(Log.Logger);
                if (!telemetryConfiguration.DisableTelemetry)
                {
                    builder.AddApplicationInsights(instrumentationKey);
                }
            });
            return services;
        }

        public static void FlushAppInsightsLogging(this IServiceCollection services, bool useOffline)
        {
            if (!useOffline)
            {
                new TelemetryClient(services.BuildServiceProvider().GetRequiredService<IOptions<TelemetryConfiguration>>().Value).Flush();
            }
        }
    }
}
