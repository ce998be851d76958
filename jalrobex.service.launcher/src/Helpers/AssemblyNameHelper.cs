using System;
using NuGet;

namespace jalrobex.service.launcher.Helpers
{
    public static class AssemblyNameHelper
    {
        internal static readonly Version Version_1_3 = new Version(1, 3);

        public static string GetAssemblyNameByVersion(string version, string package)
        {
            var semanticVersion = new SemanticVersion(version);
            // Versions below 1.3 use the ".net40" name. For example, "1.2.5" with package "P"
            // gives "P.net40", and "1.3.0" gives "P". An invalid version string throws.
            return semanticVersion.Version < Version_1_3 ? $"{package}.net40" : package;
        }
    }
}
