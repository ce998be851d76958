/*
 * Shorthand extensions that log at Information level, with or without an event id, passing the
 * message template and arguments straight to ILogger.Log.
 */
using Microsoft.Extensions.Logging;

namespace jalrobex.service.launcher
{
    public static class LoggerExtensions
    {
        public static void LogEvent(this ILogger logger, EventId eventId, string message, params object[] args)
        {
            logger.Log(LogLevel.Information, eventId, message, args);
        }

        public static void LogEvent(this ILogger logger, string message, params object[] args)
        {
            logger.Log(LogLevel.Information, message, args);
        }
      
    }
}
