/*
 * Models the JSON in a charge item's case data: agency, voucher, product group and VAT text, plus
 * an optional list of sub items, each with its own item case, amounts, unit and product group.
 */
using System.Collections.Generic;

namespace jalrobex.Exports.Common.Models
{
    /// <summary>
    /// Read from ChargeItem.ftChargeItemCaseData.
    /// </summary>
    public class ChargeItemCaseData
    {
        public string AgencyId { get; set; }
        public string VoucherNr { get; set; }
        public string ProductGroupId { get; set; }
        public string VatDefinitionDescription { get; set; }
        public List<ChargeItemCaseDataSubItem> SubItems { get; set; }
    }

    public class ChargeItemCaseDataSubItem
    {
        public long ftSubChargeItemCase { get; set; }
        public string ProductNumber { get; set; }
        public string GTIN { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Nullable, so a sub item without a unit quantity stays null, unlike Quantity and Amount,
        /// which default to zero.
        /// </summary>
        public decimal? UnitQuantity { get; set; }
        public string Unit { get; set; }
        public ChargeItemCaseDataProductGroup ProductGroup { get; set; }
    }

    public class ChargeItemCaseDataProductGroup
    {
        public string ProductGroupId { get; set; }
        public string ProductGroupName { get; set; }
    }
}
