/*
 * Decimal place counts per kind of number, suited as PrecisionAttribute arguments; 5 places would
 * write 1.5 as 1,50000.
 */
namespace jalrobex.Exports.DSFinVK.Constants
{
    public static class Precisions
    {
        public const int AggregatedCurrencyAmount2Digits = 2;
        public const int AggregatedCurrencyAmount = 5;
        public const int PricePerUnit = 5;
        public const int Quantity = 3;
        public const int CurrencyAmount = 2;
        public const int VatRate = 2;
    }
}
