// Stand-in for the maker's jalrobex.storage.serialization.V0 cash box configuration (no registry serves it): the members this project calls.
using System;

namespace jalrobex.storage.serialization.V0
{
    public class ftCashBoxConfiguration
    {
        public ftCashBoxConfiguration() { }

        public ftCashBoxConfiguration(Guid cashBoxId)
        {
            ftCashBoxId = cashBoxId;
        }

        public Guid ftCashBoxId { get; set; }
        /// <summary>Version of the configuration: a newer one makes the launcher update its packages.</summary>
        public long TimeStamp { get; set; }
        public PackageConfiguration[] ftSignaturCreationDevices { get; set; } = new PackageConfiguration[0];
        public PackageConfiguration[] ftQueues { get; set; } = new PackageConfiguration[0];
        public PackageConfiguration[] helpers { get; set; } = new PackageConfiguration[0];
    }
}
