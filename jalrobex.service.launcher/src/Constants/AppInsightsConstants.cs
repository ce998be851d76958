/*
 * Returns one of two fixed instrumentation keys: the sandbox key when the flag passed to
 * GetInstrumentationKey is true, the production key otherwise.
 */
namespace jalrobex.service.launcher.Constants
{
    public static class AppInsightsConstants
    {
        private const string INSTRUMENTATION_KEY_SANDBOX = "<sandbox-instrumentation-key>";
        private const string INSTRUMENTATION_KEY_PRODUCTION = "<production-instrumentation-key>";

        public static string GetInstrumentationKey(bool sandbox)
        {
            if (sandbox)
                return INSTRUMENTATION_KEY_SANDBOX;
            else
                return INSTRUMENTATION_KEY_PRODUCTION;
        }
    }
}
