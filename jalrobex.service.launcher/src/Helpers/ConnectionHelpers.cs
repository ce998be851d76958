/*
 * Changes process-wide networking defaults: a certificate validation callback on
 * ServicePointManager, and a default WebRequest proxy read from AppDomain data.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace jalrobex.service.launcher.Helpers
{
    public static class ConnectionHelpers
    {
        internal static void DisableSSLValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback += (s, certificate, chain, sslPolicyErrors) => true;
        }

        internal static void SetupProxy()
        {
            var proxy = (IWebProxy)AppDomain.CurrentDomain.GetData("Proxy");
            // When no "Proxy" entry exists, the current default proxy is left unchanged.
            if (proxy != null)
            {
                WebRequest.DefaultWebProxy = proxy;
            }

        }
    }
}
