/*
 * Computes the VAT contained in a sub-item's Amount: the rate comes from its ftSubChargeItemCase,
 * where any nonzero sentVatRate wins, and both values go to TaxCalculator.
 */
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK.Extensions
{
    public static class ChargeItemCaseDataSubItemExtensions
    {
        public static decimal CalculateVAT(this ChargeItemCaseDataSubItem subItem, ILogger logger, decimal sentVatRate, System.DateTime moment)
        {
            return TaxCalculator.CalculateVAT(subItem.Amount, subItem.ftSubChargeItemCase.GetVATRate(logger, sentVatRate, moment));
        }
    }
}
