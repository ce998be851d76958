#if !NETSTANDARD2_1
using jalrobex.storage.encryption.V0;
using jalrobex.service.launcher.Helpers;
using jalrobex.storage.serialization.V0;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace jalrobex.service.launcher
{
    public class Configuration
    {
        private static System.Configuration.Configuration _exeConfig = null;
        private static System.Configuration.Configuration _ExeConfig
        {
            get
            {
                if (_exeConfig == null)
                {
                    _exeConfig = ConfigurationManager.OpenExeConfiguration(GetEntryAssembly().Location);
                }
                return _exeConfig;
            }
        }

        internal static bool RunTest = false;
        internal static bool StopableTest = true;
        
        private static LogLevel? _RuntimeOnlyLogLevel = null;

        private static string _RuntimeOnlyLogFile = null;

        private static Guid _CashBoxId = Guid.Empty;
        private const string _CashBoxIdKey = "cashboxid";

        private static Assembly _entryAssembly = null;
        internal static Assembly GetEntryAssembly()
        {
            if (_entryAssembly == null)
            {
                _entryAssembly = Assembly.GetEntryAssembly();
            }
            return _entryAssembly;
        }

        private static string _AccessToken = null;
        private const string _AccessTokenKey = "accesstoken";

        private static bool _UseOffline = false;
        private const string _UseOfflineKey = "useoffline";

        private static bool _telemetryOptOut = false;
        private const string _telemetryOptOutKey = "telemetry-optout";
        
        private static string _ServiceFolder = null;
        private const string _ServiceFolderKey = "servicefolder";

        private static bool _Sandbox = false;
        private const string _SandboxKey = "sandbox";

        private static bool _SSLValidation = true;
        private const string _SSLValidationKey = "sslvalidation";

        private static bool _AppInsights = true;
        private const string _AppInsightsKey = "appinsights";

        private static string _PackagesUrl = null;
        private const string _PackagesUrlKey = "packagesurl";

        private static string _LogFile = null;
        private const string _LogFileKey = "logfile";

        private static LogLevel? _LogLevel = null;
        private const string _LogLevelKey = "loglevel";

        private static string _nativeLibArchitecture = null;
        private const string _nativeLibArchitectureKey = "nativelibarch";

        private static int _ConnectionTimeout = 15;
        private const string _ConnectionTimeoutKey = "connectiontimeout";

        private static int _ConnectionRetry = 1;
        private const string _ConnectionRetryKey = "connectionretry";

        private static int _ScuTimeout = 75;
        private const string _ScuTimeoutKey = "scutimeout";

        private static WebProxy _Proxy = null;
        private const string _ProxyKey = "proxy";

        internal static string BaseBinPath => Path.Combine(ServiceFolder, CashBoxId.ToString());

        public ftCashBoxConfiguration Data { get; private set; }

        internal static Guid CashBoxId
        {
            get
            {
                if (_CashBoxId == Guid.Empty)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_CashBoxIdKey))
                    {
                        try
                        {
                            _CashBoxId = Guid.Parse(_ExeConfig.AppSettings.Settings[_CashBoxIdKey].Value);
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Error(ex, "{0}", ex.Message);
                        }
                    }
                }
                return _CashBoxId;
            }
            set
            {
                if (_CashBoxId == Guid.Empty || CashBoxId != value)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_CashBoxIdKey))
                    {
                        _ExeConfig.AppSettings.Settings[_CashBoxIdKey].Value = value.ToString();
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_CashBoxIdKey, value.ToString());
                    }
                    _ExeConfig.Save();
                }
                _CashBoxId = value;
            }
        }

        internal static string AccessToken
        {
            get
            {
                if (_AccessToken == null)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_AccessTokenKey))
                    {
                        _AccessToken = _ExeConfig.AppSettings.Settings[_AccessTokenKey].Value;
                    }
                }
                return _AccessToken;
            }
            set
            {
                if (_AccessToken == null || !string.Equals(AccessToken, value))
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_AccessTokenKey))
                    {
                        _ExeConfig.AppSettings.Settings[_AccessTokenKey].Value = value;
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_AccessTokenKey, value);
                    }
                    _ExeConfig.Save();
                }
                _AccessToken = value;
            }
        }

        internal static bool UseOffline
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_UseOfflineKey))
                {
                    _UseOffline = bool.Parse(_ExeConfig.AppSettings.Settings[_UseOfflineKey].Value);
                }
                return _UseOffline;
            }
            set
            {
                if (UseOffline != value)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_UseOfflineKey))
                    {
                        _ExeConfig.AppSettings.Settings[_UseOfflineKey].Value = value.ToString();
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_UseOfflineKey, value.ToString());
                    }
                    _ExeConfig.Save();
                }
                _UseOffline = value;
            }
        }

        internal static bool TelemetryOptOut
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_telemetryOptOutKey))
                {
                    _telemetryOptOut = bool.Parse(_ExeConfig.AppSettings.Settings[_telemetryOptOutKey].Value);
                }
                return _telemetryOptOut;
            }
            set
            {
                if (TelemetryOptOut != value)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_telemetryOptOutKey))
                    {
                        _ExeConfig.AppSettings.Settings[_telemetryOptOutKey].Value = value.ToString();
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_telemetryOptOutKey, value.ToString());
                    }
                    _ExeConfig.Save();
                }
                _telemetryOptOut = value;
            }
        }

        internal static string ServiceFolder
        {
            get
            {
                if (_ServiceFolder == null)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ServiceFolderKey))
                    {
                        try
                        {
                            string configVal = _ExeConfig.AppSettings.Settings[_ServiceFolderKey].Value;
                            if (!Directory.Exists(configVal))
                            {
                                Directory.CreateDirectory(configVal);
                            }
                            _ServiceFolder = configVal;
                            return _ServiceFolder;
                        }
                        catch (Exception)
                        {
                            _ServiceFolder = null;
                        }
                    }
                    try
                    {
                        var commonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                        _ServiceFolder = Path.Combine(commonApplicationDataPath, "jalrobex", "service");
                        if (!Directory.Exists(_ServiceFolder))
                        {
                            Directory.CreateDirectory(_ServiceFolder);
                        }
                        if (!RuntimeHelpers.IsMono)
                        {
                            var dInfo = new DirectoryInfo(_ServiceFolder);
                            var dSecurity = dInfo.GetAccessControl();
                            var sid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                            dSecurity.ModifyAccessRule(AccessControlModification.Reset,
                                new FileSystemAccessRule(sid, FileSystemRights.ReadAndExecute, AccessControlType.Allow)
                                , out var _);
                            dSecurity.ModifyAccessRule(AccessControlModification.Reset,
                                new FileSystemAccessRule(sid, FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow)
                                , out var _);
                            dInfo.SetAccessControl(dSecurity);
                        }

                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Logger.Error(ex, "Cannot set ACL to ServiceFoler");
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex, "{0}", ex.Message);
                    }
                }
                return _ServiceFolder;
            }
            set
            {
                try
                {
                    string configVal = value;
                    if (!Directory.Exists(configVal))
                    {
                        Directory.CreateDirectory(configVal);
                    }
                    _ServiceFolder = configVal;
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ServiceFolderKey))
                    {
                        _ExeConfig.AppSettings.Settings[_ServiceFolderKey].Value = configVal;
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_ServiceFolderKey, configVal);
                    }
                    _ExeConfig.Save();
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, "{0}", ex.Message);
                }
            }
        }

        internal static bool Sandbox
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_SandboxKey))
                {
                    _Sandbox = bool.Parse(_ExeConfig.AppSettings.Settings[_SandboxKey].Value);
                }
                return _Sandbox;
            }
            set
            {
                if (Sandbox != value)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_SandboxKey))
                    {
                        _ExeConfig.AppSettings.Settings[_SandboxKey].Value = value.ToString();
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_SandboxKey, value.ToString());
                    }
                    _ExeConfig.Save();
                }
                _Sandbox = value;
            }
        }
        internal static bool SSLValidation
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_SSLValidationKey))
                {
                    _SSLValidation = bool.Parse(_ExeConfig.AppSettings.Settings[_SSLValidationKey].Value);
                }
                return _SSLValidation;
            }
            set
            {
                if (SSLValidation != value)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_SSLValidationKey))
                    {
                        _ExeConfig.AppSettings.Settings[_SSLValidationKey].Value = value.ToString();
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_SSLValidationKey, value.ToString());
                    }
                    _ExeConfig.Save();
                }
                _SSLValidation = value;
            }
        }

        internal static bool AppInsights
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_AppInsightsKey))
                {
                    _AppInsights = bool.Parse(_ExeConfig.AppSettings.Settings[_AppInsightsKey].Value);
                }
                return _AppInsights;
            }
            set
            {
                if (AppInsights != value)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_AppInsightsKey))
                    {
                        _ExeConfig.AppSettings.Settings[_AppInsightsKey].Value = value.ToString();
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_AppInsightsKey, value.ToString());
                    }
                    _ExeConfig.Save();
                }
                _AppInsights = value;
            }
        }

        internal static string PackagesUrl
        {
            get
            {
                if (_PackagesUrl == null)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_PackagesUrlKey))
                    {
                        _PackagesUrl = _ExeConfig.AppSettings.Settings[_PackagesUrlKey].Value;
                        if (!_PackagesUrl.EndsWith("/"))
                        {
                            _PackagesUrl += "/";
                        }

                    }
                    else
                    {
                        if (Sandbox)
                        {
                            _PackagesUrl = "https://packages-sandbox.example/";
                        }
                        else
                        {
                            _PackagesUrl = "https://packages.example/";
                        }
                    }
                }
                return _PackagesUrl;
            }
            set
            {
                if (_PackagesUrl == null || !string.Equals(PackagesUrl, value))
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_PackagesUrlKey))
                    {
                        _ExeConfig.AppSettings.Settings[_PackagesUrlKey].Value = value;
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_PackagesUrlKey, value);
                    }
                    _ExeConfig.Save();
                }
                _PackagesUrl = value;
            }
        }

        internal static string LogFile
        {
            get
            {
                if (_RuntimeOnlyLogFile != null)
                {
                    return _RuntimeOnlyLogFile;
                }

                if (_LogFile == null)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_LogFileKey))
                    {
                        _LogFile = _ExeConfig.AppSettings.Settings[_LogFileKey].Value;
                    }
                }
                return _LogFile;
            }
            set
            {
                if (_LogFile == null || !string.Equals(LogFile, value))
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_LogFileKey))
                    {
                        _ExeConfig.AppSettings.Settings[_LogFileKey].Value = value;
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_LogFileKey, value);
                    }
                    _ExeConfig.Save();
                }
                _LogFile = value;
            }
        }

        internal static void SetRuntimeOnlyLogLevel(LogLevel level)
        {
            _RuntimeOnlyLogLevel = level;
        }

        internal static void SetRuntimeOnlyLogFile(string path)
        {
            _RuntimeOnlyLogFile = path;
        }

        internal static LogLevel Verbosity
        {
            get
            {
                if (_RuntimeOnlyLogLevel.HasValue)
                {
                    return _RuntimeOnlyLogLevel.Value;
                }

                if (!_LogLevel.HasValue)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_LogLevelKey))
                    {
                        _LogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), _ExeConfig.AppSettings.Settings[_LogLevelKey].Value);
                    }
                }
                return _LogLevel ?? LogLevel.Information;
            }
            set
            {
                if (!_LogLevel.HasValue || Verbosity != value)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_LogLevelKey))
                    {
                        _ExeConfig.AppSettings.Settings[_LogLevelKey].Value = value.ToString();
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_LogLevelKey, value.ToString());
                    }
                    _ExeConfig.Save();
                }
                _LogLevel = value;
            }
        }

        internal static string NativeLibArchitecture
        {
            get
            {
                if (_nativeLibArchitecture == null)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_nativeLibArchitectureKey))
                    {
                        _nativeLibArchitecture = _ExeConfig.AppSettings.Settings[_nativeLibArchitectureKey].Value;
                    }
                }
                return _nativeLibArchitecture;
            }
            set
            {
                if (_nativeLibArchitecture == null || !string.Equals(NativeLibArchitecture, value))
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_nativeLibArchitectureKey))
                    {
                        _ExeConfig.AppSettings.Settings[_nativeLibArchitectureKey].Value = value;
                    }
                    else
                    {
                        _ExeConfig.AppSettings.Settings.Add(_nativeLibArchitectureKey, value);
                    }
                    _ExeConfig.Save();
                }
                _nativeLibArchitecture = value;
            }
        }

        internal static int ConnectionTimeout
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ConnectionTimeoutKey))
                {
                    int tmp = 0;
                    int.TryParse(_ExeConfig.AppSettings.Settings[_ConnectionTimeoutKey].Value, out tmp);
                    if (tmp > 0)
                    {
                        _ConnectionTimeout = tmp;
                    }
                }
                return _ConnectionTimeout;
            }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ConnectionTimeoutKey))
                {
                    _ExeConfig.AppSettings.Settings[_ConnectionTimeoutKey].Value = value.ToString();
                }
                else
                {
                    _ExeConfig.AppSettings.Settings.Add(_ConnectionTimeoutKey, value.ToString());
                }
                _ExeConfig.Save();
                _ConnectionTimeout = value;
            }
        }

        internal static int ConnectionRetry
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ConnectionRetryKey))
                {
                    int tmp = 0;
                    int.TryParse(_ExeConfig.AppSettings.Settings[_ConnectionRetryKey].Value, out tmp);
                    if (tmp > 0)
                    {
                        _ConnectionRetry = tmp;
                    }
                }
                return _ConnectionRetry;
            }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ConnectionRetryKey))
                {
                    _ExeConfig.AppSettings.Settings[_ConnectionRetryKey].Value = value.ToString();
                }
                else
                {
                    _ExeConfig.AppSettings.Settings.Add(_ConnectionRetryKey, value.ToString());
                }
                _ExeConfig.Save();
                _ConnectionRetry = value;
            }
        }

        internal static int ScuTimeout
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ScuTimeoutKey))
                {
                    int.TryParse(_ExeConfig.AppSettings.Settings[_ScuTimeoutKey].Value, out int tmp);
                    if (tmp > 0)
                    {
                        _ScuTimeout = tmp;
                    }
                }
                return _ScuTimeout;
            }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ScuTimeoutKey))
                {
                    _ExeConfig.AppSettings.Settings[_ScuTimeoutKey].Value = value.ToString();
                }
                else
                {
                    _ExeConfig.AppSettings.Settings.Add(_ScuTimeoutKey, value.ToString());
                }
                _ExeConfig.Save();
                _ScuTimeout = value;
            }
        }

        internal static WebProxy Proxy
        {
            get
            {
                if (_Proxy == null)
                {
                    if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ProxyKey))
                    {
                        try
                        {
                            var encrypted = Convert.FromBase64String(_ExeConfig.AppSettings.Settings[_ProxyKey].Value);
                            _Proxy = TryCreateProxy(Encoding.UTF8.GetString(Encryption.Decrypt(encrypted, Convert.FromBase64String(AccessToken))));
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Error(ex, "{0}", ex.Message);
                        }
                    }
                }
                return _Proxy;
            }
        }

        internal static string ProxyAddress
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ProxyKey))
                {
                    try
                    {
                        var encrypted = Convert.FromBase64String(_ExeConfig.AppSettings.Settings[_ProxyKey].Value);
                        var proxyentries = Encoding.UTF8.GetString(Encryption.Decrypt(encrypted, Convert.FromBase64String(AccessToken))).Split(';');
                        foreach (var proxyentry in proxyentries)
                        {
                            if (proxyentry.StartsWith("address="))
                            {
                                return proxyentry.Substring(proxyentry.IndexOf("=")+1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex, "{0}", ex.Message);
                    }
                }
                return null;
            }
        }

        internal static string ProxyUsername
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ProxyKey))
                {
                    try
                    {
                        var encrypted = Convert.FromBase64String(_ExeConfig.AppSettings.Settings[_ProxyKey].Value);
                        var proxyentries = Encoding.UTF8.GetString(Encryption.Decrypt(encrypted, Convert.FromBase64String(AccessToken))).Split(';');
                        foreach (var proxyentry in proxyentries)
                        {
                            if (proxyentry.StartsWith("username="))
                            {
                                return proxyentry.Substring(proxyentry.IndexOf("=") + 1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex, "{0}", ex.Message);
                    }
                }
                return null;
            }
        }

        internal static string ProxyPassword
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ProxyKey))
                {
                    try
                    {
                        var encrypted = Convert.FromBase64String(_ExeConfig.AppSettings.Settings[_ProxyKey].Value);
                        var proxyentries = Encoding.UTF8.GetString(Encryption.Decrypt(encrypted, Convert.FromBase64String(AccessToken))).Split(';');
                        foreach (var proxyentry in proxyentries)
                        {
                            if (proxyentry.StartsWith("password="))
                            {
                                return proxyentry.Substring(proxyentry.IndexOf("=") + 1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex, "{0}", ex.Message);
                    }
                }
                return null;
            }
        }

        internal static string ProxyString
        {
            get
            {
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ProxyKey))
                {
                    try
                    {
                        var encrypted = Convert.FromBase64String(_ExeConfig.AppSettings.Settings[_ProxyKey].Value);
                        return Encoding.UTF8.GetString(Encryption.Decrypt(encrypted, Convert.FromBase64String(AccessToken)));
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex, "{0}", ex.Message);
                    }
                }
                return null;
            }
        }

        internal static void TrySetProxy(string proxyString)
        {
            try
            {
                _Proxy = TryCreateProxy(proxyString);

                string encrypted = Convert.ToBase64String(Encryption.Encrypt(Encoding.UTF8.GetBytes(proxyString), Convert.FromBase64String(AccessToken)));
                if (_ExeConfig.AppSettings.Settings.AllKeys.Contains(_ProxyKey))
                {
                    _ExeConfig.AppSettings.Settings[_ProxyKey].Value = encrypted;
                }
                else
                {
                    _ExeConfig.AppSettings.Settings.Add(_ProxyKey, encrypted);
                }
                _ExeConfig.Save();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "{0}", ex.Message);
            }
        }

        /// <summary>
        /// Saves a start argument "-key=value" through the setter of its key (the proxy through
        /// TrySetProxy); a key this class doesn't name is ignored.
        /// </summary>
        internal static void SetFromArgument(string key, string value)
        {
            switch (key.ToLower())
            {
                case _CashBoxIdKey: CashBoxId = Guid.Parse(value); break;
                case _AccessTokenKey: AccessToken = value; break;
                case _UseOfflineKey: UseOffline = bool.Parse(value); break;
                case _telemetryOptOutKey: TelemetryOptOut = bool.Parse(value); break;
                case _ServiceFolderKey: ServiceFolder = value; break;
                case _SandboxKey: Sandbox = bool.Parse(value); break;
                case _SSLValidationKey: SSLValidation = bool.Parse(value); break;
                case _AppInsightsKey: AppInsights = bool.Parse(value); break;
                case _PackagesUrlKey: PackagesUrl = value; break;
                case _LogFileKey: LogFile = value; break;
                case _LogLevelKey: Verbosity = (LogLevel)Enum.Parse(typeof(LogLevel), value, true); break;
                case _nativeLibArchitectureKey: NativeLibArchitecture = value; break;
                case _ConnectionTimeoutKey: ConnectionTimeout = int.Parse(value); break;
                case _ConnectionRetryKey: ConnectionRetry = int.Parse(value); break;
                case _ScuTimeoutKey: ScuTimeout = int.Parse(value); break;
                case _ProxyKey: TrySetProxy(value); break;
            }
        }

        internal static WebProxy TryCreateProxy(string proxyString)
        {
            var address = String.Empty;
            var bypassOnLocal = true;
            var bypassList = new List<string>();
            var username = String.Empty;
            var password = String.Empty;

            if (proxyString.ToLower() == "off")
            {
                return new WebProxy();
            }

            foreach (var proxyOption in proxyString.Split(';'))
            {
                var splittedOption = proxyOption.Split('=');
                if (splittedOption.Length >= 2)
                {
                    switch (splittedOption[0].ToLower().Trim())
                    {
                        case "address":
                            address = splittedOption[1];
                            break;
                        case "bypasslocalhost":
                            bool.TryParse(splittedOption[1], out bypassOnLocal);
                            break;
                        case "bypass":
                            bypassList.Add(splittedOption[1]);
                            break;
                        case "username":
                            username = splittedOption[1];
                            break;
                        case "password":
                            password = splittedOption[1];
                            break;
                    }
                }
            }

            WebProxy proxy = null;
            if (!String.IsNullOrWhiteSpace(address))
            {
                proxy = new WebProxy(address, bypassOnLocal, bypassList.ToArray());
            }
            else
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(username))
            {
                proxy.UseDefaultCredentials = false;
                proxy.Credentials = new NetworkCredential(username, password);
            }
            return proxy;
        }

        private bool _ForceUpdateConfigurationFile = false;
        internal bool UpdatePackage
        {
            get
            {
                if (_ForceUpdateConfigurationFile)
                {
                    return true;
                }
                if (UseOffline && !Directory.Exists(Path.Combine(Path.GetDirectoryName(GetEntryAssembly().Location), "packages")))
                {
                    return false;
                }
                return _UpdatePackage;
            }
        }
        private bool _UpdatePackage = false;

        internal string ConfigurationFile => Path.Combine(ServiceFolder, $"Configuration-{CashBoxId}.json");
        internal string DefaultConfigurationFile => Path.Combine(Path.GetDirectoryName(GetEntryAssembly().Location), "configuration.json");

        public static string SSLRootCertificatePath { get; internal set; }
        public static string SSLServerKeyFilePath { get; internal set; }
        public static string SSLServerChaineFilePath { get; internal set; }

        public void SaveToFallback()
        {
            Log.Logger.Information("Save configuration to {0}", ConfigurationFile);
            File.WriteAllText(ConfigurationFile, JsonConvert.SerializeObject(Data));
        }

        public void LoadFromFallback()
        {
            if (!File.Exists(ConfigurationFile))
            {
                throw new Exception($"The fallback configuration file {ConfigurationFile} doesn't exist.");
            }
            Log.Logger.Information("Load configuration from {0}", ConfigurationFile);
            var ftCashBoxConfigurationJson = File.ReadAllText(ConfigurationFile);
            Data = JsonConvert.DeserializeObject<ftCashBoxConfiguration>(ftCashBoxConfigurationJson);
        }

        public void LoadFromDefault()
        {
            if (!File.Exists(DefaultConfigurationFile))
            {
                throw new Exception($"The default configuration file {DefaultConfigurationFile} doesn't exist.");
            }
            Log.Logger.Information("Load configuration from {0}", DefaultConfigurationFile);
            var ftCashBoxConfigurationJson = File.ReadAllText(DefaultConfigurationFile);
            Data = JsonConvert.DeserializeObject<ftCashBoxConfiguration>(ftCashBoxConfigurationJson);
        }
        
        public Configuration()
        {
            if (TryDownload())
            {
                long fallbackTimeStamp = 0;
                if (File.Exists(ConfigurationFile))
                {
                    var timeStamp = JsonConvert.DeserializeObject<TimeStampConfiguration>(File.ReadAllText(ConfigurationFile));
                    fallbackTimeStamp = timeStamp.TimeStamp;
                }

                if (Data.TimeStamp > fallbackTimeStamp)
                {
                    _UpdatePackage = true;
                }
            }
            else
            {
                if (_ForceUpdateConfigurationFile && File.Exists(DefaultConfigurationFile))
                {
                    LoadFromDefault();
                }
                else if (File.Exists(ConfigurationFile))
                {
                    LoadFromFallback();
                }
                else if (File.Exists(DefaultConfigurationFile))
                {
                    LoadFromDefault();
                }
                else
                {
                    Log.Logger.Warning("Offline configuration not found");
                    Data = new ftCashBoxConfiguration(CashBoxId);
                    throw new ArgumentException("No configuration found");
                }
            } 
        }

        private bool TryDownload()
        {
            if (!UseOffline)
            {
                int tryNr = ConnectionRetry;
                while (tryNr-- > 0)
                {
                    try
                    {
                        Log.Logger.Verbose("Try to download configuration from {0}", PackagesUrl);
                        WebRequest request = WebRequest.Create(new Uri(new Uri(PackagesUrl), "api/configuration"));
                        request.ContentType = "application/json";
                        request.Method = "GET";
                        request.Headers.Add(_CashBoxIdKey, CashBoxId.ToString());
                        request.Headers.Add(_AccessTokenKey, AccessToken);
                        request.Timeout = ConnectionTimeout * 1000;
                        using (WebResponse response = request.GetResponse())
                        using (Stream dataStream = response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(dataStream))
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            var serializer = JsonSerializer.Create();
                            Data = serializer.Deserialize<ftCashBoxConfiguration>(jsonReader);
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex, "{0}", ex.Message);
                        if (tryNr > 0)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
            else
            {
                try
                {
                    if (File.Exists(DefaultConfigurationFile) && File.Exists(ConfigurationFile))
                    {
                        dynamic defaultConfig = JsonConvert.DeserializeObject(File.ReadAllText(DefaultConfigurationFile));
                        dynamic currentConfig = JsonConvert.DeserializeObject(File.ReadAllText(ConfigurationFile));

                        if (defaultConfig.TimeStamp > currentConfig.TimeStamp)
                        {
                            _ForceUpdateConfigurationFile = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, "{0}", ex.Message);
                }
            }
            return false;
        }
    }
}
#endif
