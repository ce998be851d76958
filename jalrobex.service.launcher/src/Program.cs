using System;
using System.Linq;
using System.Threading;
using jalrobex.service.launcher.Constants;
using jalrobex.service.launcher.Extensions;
using jalrobex.service.launcher.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mono.Unix;
using Mono.Unix.Native;

namespace jalrobex.service.launcher
{
    public static class Program
    {
        /// <summary>
        /// Saves each "-key=value" argument through Configuration, starts ftService and runs until
        /// Ctrl+C, SIGTERM or (with a console attached) Enter. Returns 1 when the start fails.
        /// </summary>
        public static int Main(string[] args)
        {
            // The proxy last: it is stored encrypted with the access token.
            foreach (var arg in args.OrderBy(a => a.StartsWith("-proxy=", StringComparison.OrdinalIgnoreCase)))
            {
                var separator = arg.IndexOf('=');
                if (arg.StartsWith("-") && separator > 1)
                {
                    Configuration.SetFromArgument(arg.Substring(1, separator - 1), arg.Substring(separator + 1));
                }
            }

            var services = new ServiceCollection().AddAppInsightsLogging(AppInsightsConstants.GetInstrumentationKey(Configuration.Sandbox), "jalrobex.service.launcher", typeof(Program).Assembly.GetName().Version.ToString(),
                Configuration.CashBoxId, Configuration.ServiceFolder, Configuration.Verbosity, Configuration.UseOffline, Configuration.LogFile, Configuration.TelemetryOptOut);
            services.AddSingleton<ftService>();
            var serviceProvider = services.BuildServiceProvider();
            var logger = serviceProvider.GetRequiredService<ILogger<ftService>>();
            var service = serviceProvider.GetRequiredService<ftService>();

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            if (RuntimeHelpers.IsMono)
            {
                WaitForSignals(stop);
            }

            try
            {
                service.Start();
            }
            catch (Exception e)
            {
                logger.LogCritical(e, "The service could not start: {0}", e.Message);
                service.Stop();
                return 1;
            }
            // Only now: Mono's console in each package's domain reads the terminal while it sets up.
            if (!Console.IsInputRedirected)
            {
                new Thread(() =>
                {
                    if (Console.ReadLine() != null)
                    {
                        stop.Set();
                    }
                }) { IsBackground = true }.Start();
            }
            logger.LogInformation("Running; stop with Ctrl+C");
            stop.WaitOne();
            logger.LogInformation("Stopping");
            service.Stop();
            services.FlushAppInsightsLogging(Configuration.UseOffline);
            return 0;
        }

        // Under Mono, SIGTERM, and SIGINT without a terminal (with one, Mono's console raises
        // CancelKeyPress), arrive through Mono.Posix.
        private static void WaitForSignals(ManualResetEvent stop)
        {
            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            new Thread(() =>
            {
                UnixSignal.WaitAny(signals);
                stop.Set();
            }) { IsBackground = true }.Start();
        }
    }
}
