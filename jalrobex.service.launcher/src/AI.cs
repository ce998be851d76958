/*
 * Wires Application Insights into the service and mirrors its telemetry into the local log. Setup
 * registers an initializer that stamps each telemetry item with package, version, cashbox id, host
 * and disk details. It also adds a processor that copies selected items to the ILogger before
 * passing them down the chain, and hooks unhandled AppDomain exceptions so they are reported with
 * environment details. Setup has to run before telemetry is sent for the initializer and processor
 * to apply. When the settings opt out, none of this is registered.
 */
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.ApplicationInsights;
using jalrobex.service.launcher.Constants;
using jalrobex.service.launcher.Helpers;
using System.IO;

namespace jalrobex.service.launcher
{
    public class AI
    {
        /// <summary>
        /// Created from the active configuration. Within this class it is used only by the
        /// unhandled-exception hook.
        /// </summary>
        private static TelemetryClient telemetryClient = new TelemetryClient();

        /// <summary>
        /// Flushes the shared static client when an AI instance is finalized.
        /// </summary>
        ~AI()
        {
            telemetryClient?.Flush();
        }

        public static void Setup(ILogger<ftService> logger)
        {
            try
            {
                // Opting out returns before anything is added, so no initializer, processor or
                // exception hook is installed.
                if (AppDomainSettings.TelemetryOptOut)
                {
                    return;
                }

                // The settings are read once, here, and copied into the initializer, so later
                // changes to AppDomainSettings are not reflected in telemetry.
                TelemetryConfiguration.Active.TelemetryInitializers.Add(new AppInsightsSiteConfigInitializer(AppDomainSettings.Package, AppDomainSettings.Version, AppDomainSettings.CashBoxId, AppDomainSettings.ServiceFolder, AppDomainSettings.Sandbox));
                // The chain builder supplies the next processor, so the logging processor always
                // runs ahead of the default sink.
                TelemetryConfiguration.Active.TelemetryProcessorChainBuilder.Use((next) => {
                    return new AppInsightsTelemetryProcessor(logger, AppDomainSettings.Sandbox, next);
                });
                // The processor added above only takes effect once the chain is rebuilt.
                TelemetryConfiguration.Active.TelemetryProcessorChainBuilder.Build();

                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    try
                    {
                        // If ExceptionObject is not an Exception, this cast throws, and the catch
                        // below reports that InvalidCastException instead.
                        telemetryClient.TrackException((Exception)e.ExceptionObject, new Dictionary<string, string>
                        {
                            { "CurrentDirectory", Environment.CurrentDirectory },
                            { "StackTrace", Environment.StackTrace },
                            { "Is64BitProcess", Environment.Is64BitProcess.ToString() },
                            { "CLRVersion", Environment.Version.ToString() },
                            { "OSVersion", Environment.OSVersion.ToString() },
                            { "Is64BitOperatingSystem", Environment.Is64BitOperatingSystem.ToString() },
                            { "SystemDirectory", Environment.SystemDirectory },
                            { "SystemPageSize", Environment.SystemPageSize.ToString() },
                            { "UserInteractive", Environment.UserInteractive.ToString() },
                            { "HasShutdownStarted", Environment.HasShutdownStarted.ToString() },
                            { "ProcessorCount", Environment.ProcessorCount.ToString() },
                            { "WorkingSet", Environment.WorkingSet.ToString() },
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        // A second failure while reporting falls back to the console, so the
                        // handler itself never throws.
                        try
                        {
                            telemetryClient.TrackException(ex);
                        }
                        catch (Exception exx)
                        {
                            Console.WriteLine(exx);
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                // Setup failures are written to the console and swallowed, so the service keeps
                // starting without telemetry.
                Console.WriteLine($"{DateTime.UtcNow:G} ApplicationInsights initialization failed: {ex.Message}");
                Console.WriteLine(ex);
            }
        }
    }

    public class AppInsightsSiteConfigInitializer : ITelemetryInitializer
    {
        readonly string _package;
        readonly string _version;
        readonly bool _sandbox;
        readonly string _serviceFolder;

        /// <summary>
        /// Written into every item as text, in the Guid's standard string form.
        /// </summary>
        Guid _cashboxid = Guid.Empty;

        public AppInsightsSiteConfigInitializer(string package, string version, Guid cashboxid, string serviceFolder, bool sandbox = false)
        {
            _package = package;
            _version = version;
            _cashboxid = cashboxid;
            _sandbox = sandbox;
            _serviceFolder = serviceFolder;
        }
        public void Initialize(Microsoft.ApplicationInsights.Channel.ITelemetry telemetry)
        {
            // Starts from a default project name, which a non-blank package value overrides.
            telemetry.Context.Properties["project"] = "jalrobex.service";

            if (!string.IsNullOrWhiteSpace(_package))
            {
                telemetry.Context.Properties["project"] = _package;
            }

            telemetry.Context.Properties["cashboxid"] = _cashboxid.ToString();

            if (!string.IsNullOrWhiteSpace(_version))
            {
                telemetry.Context.Component.Version = _version;
            }

            telemetry.Context.Device.OperatingSystem = System.Environment.OSVersion.ToString();
            telemetry.Context.Properties["OSDescription"] = System.Runtime.InteropServices.RuntimeInformation.OSDescription;
            telemetry.Context.Properties["OSArchitecture"] = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
            telemetry.Context.Properties["ProcessArchitecture"] = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
            telemetry.Context.Properties["ServicePack"] = System.Environment.OSVersion.ServicePack;
            telemetry.Context.Properties["FrameworkDescription"] = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
            // Holds Environment.TickCount, the milliseconds elapsed since system start.
            telemetry.Context.Properties["LastSystemReboot"] = Environment.TickCount.ToString();
            // Set to -1 when the free space of the service folder's drive cannot be read.
            telemetry.Context.Properties["FreeBytesAvailable"] = GetFreeDiskSpaceOfServicefolder(_serviceFolder).ToString();

            telemetry.Context.Device.Id = System.Environment.MachineName;
            telemetry.Context.User.Id = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

            // Set on each item, so the sandbox flag decides where every item is sent.
            telemetry.Context.InstrumentationKey = AppInsightsConstants.GetInstrumentationKey(_sandbox);
        }

        private long GetFreeDiskSpaceOfServicefolder(string serviceFolder)
        {
            try
            {
                // Directory.GetDirectoryRoot reduces the folder to its root (for example "C:\"),
                // and DriveInfo reads the free space available on that drive.
                var logicalDiskData = new DriveInfo(Directory.GetDirectoryRoot(serviceFolder));
                return logicalDiskData.AvailableFreeSpace;
            }
            catch (Exception)
            {
                // Any failure, such as a null or invalid folder, is reported as -1 rather than
                // thrown.
                return -1;
            }
        }
    }

    /// <summary>
    /// Mirrors telemetry into the local log, then hands it on to the next processor.
    /// </summary>
    public class AppInsightsTelemetryProcessor : ITelemetryProcessor
    {
        private readonly ILogger _logger;
        private bool _sandbox;
        private readonly ITelemetryProcessor _next;

        public AppInsightsTelemetryProcessor(ILogger<ftService> logger, bool sandbox, ITelemetryProcessor next)
        {
            _logger = logger;
            _sandbox = sandbox;
            _next = next;
        }

        /// <summary>
        /// Work catches its own errors, so the catch here only covers anything that still escapes.
        /// Either way _next.Process runs afterwards, so a logging failure never stops the item from
        /// being forwarded.
        /// </summary>
        public void Process(Microsoft.ApplicationInsights.Channel.ITelemetry item)
        {
            try
            {
                Work(item);

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error when trying to queue processing telemetry");
            }
            _next.Process(item);
        }

        private void Work(object item)
        {
            try
            {
                if (item is DependencyTelemetry dependency)
                {
                    // A null Success counts as success, so successful or unknown dependencies are
                    // logged only in sandbox, and failed ones are always logged.
                    if (!dependency.Success.GetValueOrDefault(true) || _sandbox)
                    {
                        _logger.LogInformation($"Dependency-{dependency.Name}: {dependency.Target}=>{dependency.ResultCode} ({dependency.Duration.TotalSeconds}s)");
                    }
                }
                else if (item is EventTelemetry eventTelemetry)
                {
                    _logger.LogInformation("Event-" + eventTelemetry.Name);
                }
                else if (item is ExceptionTelemetry exception)
                {
                    _logger.LogError(exception.Exception, exception.Exception.Message);
                }
                else if (item is MetricTelemetry metric)
                {
                    if (_sandbox)
                    {
                        // A missing Count is treated as 1. Value holds the sum, so Count 4 with
                        // Value 10 logs avg 2.5.
                        if (metric.Count.GetValueOrDefault(1) == 1)
                        {
                            _logger.LogInformation($"Metric - {metric.Name}: {metric.Value}");
                        }
                        else
                        {
                            _logger.LogInformation($"Metric - {metric.Name}: {metric.Count.GetValueOrDefault(1)}x sum({metric.Value}) avg({metric.Value/metric.Count.GetValueOrDefault(1)}) min({metric.Min}) max({metric.Max})");
                        }
                    }
                }
                else if (item is RequestTelemetry request)
                {
                    // Uses the same rule as dependencies: failed requests are always logged, the
                    // rest only in sandbox.
                    if (!request.Success.GetValueOrDefault(true) || _sandbox)
                    {
                        _logger.LogInformation($"Request-{request.Name}: {request.Url}=>{request.ResponseCode} ({request.Duration.TotalSeconds}s)");
                    }
                }
                else if (item is TraceTelemetry trace)
                {
                    // Trace messages are logged at Information level whatever their original
                    // severity.
                    _logger.LogInformation(trace.Message);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Error during processing logs");
            }
        }
    }
}
