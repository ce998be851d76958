// Stand-in for the maker's jalrobex.ifPOS.v1 charge item (no registry serves it): the members this project calls.
using System;

namespace jalrobex.ifPOS.v1
{
    public class ChargeItem
    {
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal VATRate { get; set; }
        public long ftChargeItemCase { get; set; }
        public string ftChargeItemCaseData { get; set; }
        public decimal? VATAmount { get; set; }
        public string ProductNumber { get; set; }
        public string ProductBarcode { get; set; }
        public string Unit { get; set; }
        public decimal? UnitQuantity { get; set; }
        public decimal? UnitPrice { get; set; }
        public string ProductGroup { get; set; }
        public DateTime? Moment { get; set; }
    }
}
