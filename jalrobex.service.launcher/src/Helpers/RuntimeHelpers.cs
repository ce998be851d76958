/*
 * Detects the running environment: whether the Mono runtime is present, and which ARM flavour dpkg
 * reports.
 */
using System;
using System.Diagnostics;

namespace jalrobex.service.launcher.Helpers
{
    public static class RuntimeHelpers
    {
        /// <summary>
        /// Mono defines the Mono.Runtime type, so its presence alone identifies Mono.
        /// </summary>
        public static bool IsMono => Type.GetType("Mono.Runtime") != null;

        public static bool TryResolveArmArchitecture(out string armArch)
        {

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "dpkg",
                    Arguments = "--print-architecture",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };

                using var process = Process.Start(psi);
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // The checks run in this order, so output containing "armhf" maps to "linux-arm"
                // before armel is considered.
                if (output.Contains("armhf"))
                {
                    armArch = "linux-arm";
                    return true;
                }

                if (output.Contains("armel"))
                {
                    armArch = "linux-armel";
                    return true;
                }
            }
            catch
            {
                // ignored
            }


            // Reached when dpkg cannot be started or fails, or when it prints any other
            // architecture such as amd64.
            armArch = null;
            return false;
        }
    }
}
