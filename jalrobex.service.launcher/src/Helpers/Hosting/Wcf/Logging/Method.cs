/*
 * Holds an operation's name, request URL and content type for logging.
 */
namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Logging
{
    class Method
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string ContentType { get; set; }
    }
}
