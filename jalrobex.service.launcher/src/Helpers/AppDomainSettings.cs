/*
 * Stores launcher settings as named entries in the current AppDomain's data, so every caller in
 * the domain reads back whatever value was last set under the same key. Each property is a thin
 * typed wrapper over GetData and SetData, and the getters cast the stored object. String
 * properties therefore yield null when unset, while reading a Guid, bool or int property before
 * its setter has run throws, because null cannot be unboxed. EnableSSLForGrpc is not stored; it is
 * derived from three of the stored paths.
 */
using System;

namespace jalrobex.service.launcher.Helpers
{
    public static class AppDomainSettings
    {
        public static string Package
        {
            get { return (string)AppDomain.CurrentDomain.GetData("Package"); }
            set { AppDomain.CurrentDomain.SetData("Package",value); }
        }

        public static string Version
        {
            get { return (string)AppDomain.CurrentDomain.GetData("Version"); }
            set { AppDomain.CurrentDomain.SetData("Version", value); }
        }

        public static Guid CashBoxId
        {
            get { return (Guid)AppDomain.CurrentDomain.GetData("CashBoxId"); }
            set { AppDomain.CurrentDomain.SetData("CashBoxId", value); }
        }

        public static bool RunTest
        {
            get { return (bool)AppDomain.CurrentDomain.GetData("RunTest"); }
            set { AppDomain.CurrentDomain.SetData("RunTest", value); }
        }

        public static bool Sandbox
        {
            get { return (bool)AppDomain.CurrentDomain.GetData("Sandbox"); }
            set { AppDomain.CurrentDomain.SetData("Sandbox", value); }
        }


        /// <summary>
        /// SSCDNutShell.Stop reads the same "UseOffline" key directly through GetData, so renaming
        /// the key here would leave that read out of step.
        /// </summary>
        public static bool UseOffline
        {
            get { return (bool) AppDomain.CurrentDomain.GetData("UseOffline"); }
            set { AppDomain.CurrentDomain.SetData("UseOffline", value); }
        }

        public static string ServiceFolder
        {
            get { return (string)AppDomain.CurrentDomain.GetData("ServiceFolder"); }
            set { AppDomain.CurrentDomain.SetData("ServiceFolder", value); }
        }

        public static string LogFile
        {
            get { return (string)AppDomain.CurrentDomain.GetData("LogFile"); }
            set { AppDomain.CurrentDomain.SetData("LogFile", value); }
        }

        public static string SSLRootCertificatePath
        {
            get { return (string)AppDomain.CurrentDomain.GetData("SSLRootCertificatePath"); }
            set { AppDomain.CurrentDomain.SetData("SSLRootCertificatePath", value); }
        }

        public static string SSLServerKeyFilePath
        {
            get { return (string)AppDomain.CurrentDomain.GetData("SSLServerKeyFilePath"); }
            set { AppDomain.CurrentDomain.SetData("SSLServerKeyFilePath", value); }
        }

        public static string SSLServerChaineFilePath
        {
            get { return (string)AppDomain.CurrentDomain.GetData("SSLServerChaineFilePath"); }
            set { AppDomain.CurrentDomain.SetData("SSLServerChaineFilePath", value); }
        }

        /// <summary>
        /// True only when all three paths are non-empty. For example, a root certificate and key
        /// file with an empty chain path gives false, and MESSCDClientFactory then keeps insecure
        /// gRPC credentials.
        /// </summary>
        public static bool EnableSSLForGrpc => !string.IsNullOrEmpty(SSLRootCertificatePath) &&
                                                !string.IsNullOrEmpty(SSLServerKeyFilePath) &&
                                                !string.IsNullOrEmpty(SSLServerChaineFilePath);

        /// <summary>
        /// MESSCDClientFactory reads this as seconds and uses it as the client timeout when the
        /// configuration gives none.
        /// </summary>
        public static int ScuTimeout
        {
            get { return (int)AppDomain.CurrentDomain.GetData("ScuTimeout"); }
            set { AppDomain.CurrentDomain.SetData("ScuTimeout", value); }
        }
        public static bool TelemetryOptOut
        {
            get { return (bool)AppDomain.CurrentDomain.GetData("TelemetryOptOut"); }
            set { AppDomain.CurrentDomain.SetData("TelemetryOptOut", value); }
        }
    }
}
