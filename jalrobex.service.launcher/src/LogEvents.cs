/*
 * Holds shared log event ids; ConfigurationState uses 1005.
 */
using Microsoft.Extensions.Logging;

namespace jalrobex.service.launcher
{
    public class LogEvents
    {
        public static EventId ConfigurationState = new EventId(1005, "ConfigurationState");
    }
}
