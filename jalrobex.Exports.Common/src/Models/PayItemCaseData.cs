/*
 * Models the JSON in a pay item's case data; the two currency amounts are nullable, so they stay
 * null when the JSON leaves them out.
 */
namespace jalrobex.Exports.Common.Models
{
    /// <summary>
    /// Read from PayItem.ftPayItemCaseData.
    /// </summary>
    public class PayItemCaseData
    {
        public string AgencyId { get; set; }
        public string VoucherNr { get; set; }
        public string MoneyGroupId { get; set; }
        public string ItemCaseName { get; set; }
        public string CurrencyCode { get; set; }
        public decimal? ForeignCurrencyAmount { get; set; }
        public decimal? BaseCurrencyAmount { get; set; }
    }
}
