// Stand-in for an Austrian signature device behind the v0 IATSSCD contract (it is a device): answers Echo and reports each echo as telemetry.
using System.Collections.Generic;
using jalrobex.ifPOS.v0;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace jalrobex.Middleware.SCU.AT.InMemory
{
    public class InMemoryATSSCD : IATSSCD
    {
        private readonly TelemetryClient _telemetryClient = new TelemetryClient(TelemetryConfiguration.Active);

        /// <summary>Created by the launcher with its configuration.</summary>
        public InMemoryATSSCD(Dictionary<string, object> configuration)
        {
        }

        public string Echo(string message)
        {
            _telemetryClient.TrackTrace("AT SCU echo: " + message);
            return message;
        }
    }
}
