using System;

namespace jalrobex.Exports.Common.Helpers
{
    public static class TaxCalculator
    {
        /// <summary>
        /// The VAT contained in a gross amount at the given rate in percent, rounded to cents:
        /// 119 at 19 gives 19.
        /// </summary>
        public static decimal CalculateVAT(decimal grossAmount, decimal vatRatePercent) =>
            Math.Round(grossAmount * vatRatePercent / (100 + vatRatePercent), 2, MidpointRounding.AwayFromZero);
    }
}
