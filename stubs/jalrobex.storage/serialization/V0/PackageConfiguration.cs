// Stand-in for the maker's jalrobex.storage.serialization.V0 package configuration (no registry serves it): the members this project calls.
using System;
using System.Collections.Generic;

namespace jalrobex.storage.serialization.V0
{
    /// <summary>One queue, SCU or helper of a cash box: the package to install and host, and its URLs.</summary>
    [Serializable]
    public class PackageConfiguration
    {
        public Guid Id { get; set; }
        public string Package { get; set; }
        public string Version { get; set; }
        public string[] Url { get; set; }
        public Dictionary<string, object> Configuration { get; set; } = new Dictionary<string, object>();
    }
}
