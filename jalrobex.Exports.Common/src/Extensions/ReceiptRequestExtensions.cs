using jalrobex.ifPOS.v1;

namespace jalrobex.Exports.Common.Extensions
{
    /// <summary>
    /// The receipt case is the low word of ftReceiptCase; flags sit above it (0x20000 training,
    /// 0x40000 void).
    /// </summary>
    public static class ReceiptRequestExtensions
    {
        private const long VOID_FLAG = 0x40000;

        public static bool IsVoidReceipt(this ReceiptRequest request) => (request.ftReceiptCase & VOID_FLAG) == VOID_FLAG;

        public static bool IsZeroReceipt(this ReceiptRequest request) => (request.ftReceiptCase & 0xFFFF) == 0x0002;

        public static bool IsDailyClosingReceipt(this ReceiptRequest request) => (request.ftReceiptCase & 0xFFFF) == 0x0007;

        /// <summary>
        /// The name of the receipt case, e.g. "Tagesabschluss" for a daily closing; null for
        /// cases without one.
        /// </summary>
        public static string GetDescription(this ReceiptRequest request)
        {
            switch (request.ftReceiptCase & 0xFFFF)
            {
                case 0x0002: return "Null-Beleg";
                case 0x0003: return "Inbetriebnahme";
                case 0x0004: return "Außerbetriebnahme";
                case 0x0005: return "Monatsabschluss";
                case 0x0006: return "Jahresabschluss";
                case 0x0007: return "Tagesabschluss";
                default: return null;
            }
        }
    }
}
