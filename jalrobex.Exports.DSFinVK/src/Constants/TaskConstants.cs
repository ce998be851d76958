/*
 * Holds the taxonomy version, kept as text rather than a number.
 */
namespace jalrobex.Exports.DSFinVK.Constants
{
    public static class TaskConstants
    {
        public static class Versions
        {
            public const string TAXONOMIE = "2.3";
        }
    }
}
