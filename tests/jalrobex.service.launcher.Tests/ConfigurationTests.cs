/*
 * Tests the launcher's Configuration: offline, which of the default configuration.json beside the
 * entry assembly and the per-cashbox file in the service folder is loaded, and how proxy strings
 * are parsed. Configuration keeps static state (UseOffline, CashBoxId, ServiceFolder and the
 * private _entryAssembly), so these tests belong to the "Configuration" collection, and xUnit does
 * not run tests of one collection in parallel.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Xunit;

namespace jalrobex.service.launcher.Tests
{
    [Collection("Configuration")]
    public class ConfigurationTests
    {
        [Fact]
        public void OfflineTheNewerDefaultConfigurationWinsAndUpdatesThePackages()
        {
            // Configuration reads configuration.json beside the entry assembly: the launcher's here.
            typeof(Configuration).GetField("_entryAssembly", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, typeof(Configuration).Assembly);
            // These statics stay set for later tests in the same process.
            Configuration.UseOffline = true;
            Configuration.CashBoxId = Guid.NewGuid();
            Configuration.ServiceFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid())).FullName;
            var defaultFile = Path.Combine(Path.GetDirectoryName(typeof(Configuration).Assembly.Location), "configuration.json");
            var fallbackFile = Path.Combine(Configuration.ServiceFolder, $"Configuration-{Configuration.CashBoxId}.json");
            // Deleting the default first means no file exists yet, and the constructor is expected
            // to throw ArgumentException.
            File.Delete(defaultFile);
            try
            {
                Assert.Throws<ArgumentException>(() => new Configuration());

                File.WriteAllText(defaultFile, "{\"TimeStamp\":5,\"helpers\":[{\"Package\":\"default\"}]}");
                Assert.Equal("default", new Configuration().Data.helpers[0].Package);

                File.WriteAllText(fallbackFile, "{\"TimeStamp\":5,\"helpers\":[{\"Package\":\"fallback\"}]}");
                var same = new Configuration();
                // With equal TimeStamps (5 and 5) the per-cashbox file is loaded and UpdatePackage
                // stays false.
                Assert.Equal("fallback", same.Data.helpers[0].Package);
                Assert.False(same.UpdatePackage);

                File.WriteAllText(defaultFile, "{\"TimeStamp\":6,\"helpers\":[{\"Package\":\"default\"}]}");
                var newer = new Configuration();
                // A default file with a higher TimeStamp (6 > 5) wins over the per-cashbox file
                // and sets UpdatePackage.
                Assert.Equal("default", newer.Data.helpers[0].Package);
                Assert.True(newer.UpdatePackage);
            }
            finally
            {
                // Only the default file beside the assembly is removed; the per-cashbox file stays
                // in its temporary folder.
                File.Delete(defaultFile);
            }
        }

        [Fact]
        public void TryCreateProxyReadsAddressCredentialsAndBypass()
        {
            // The string is semicolon-separated key=value pairs; bypasslocalhost=false turns off
            // BypassProxyOnLocal.
            var proxy = Configuration.TryCreateProxy("address=http://proxy.local:3128;username=user;password=secret;bypass=intranet;bypasslocalhost=false");
            Assert.Equal(new Uri("http://proxy.local:3128"), proxy.Address);
            Assert.Equal("secret", ((NetworkCredential)proxy.Credentials).Password);
            Assert.False(proxy.BypassProxyOnLocal);
            Assert.Equal(new[] { "intranet" }, proxy.BypassList);

            // Without an address no proxy is made, while "off" gives a proxy whose Address is
            // null, not a null proxy.
            Assert.Null(Configuration.TryCreateProxy("username=user;password=secret"));
            Assert.Null(Configuration.TryCreateProxy("off").Address);
        }
    }
}
