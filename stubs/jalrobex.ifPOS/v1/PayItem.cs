// Stand-in for the maker's jalrobex.ifPOS.v1 pay item (no registry serves it): the members this project calls.
using System;

namespace jalrobex.ifPOS.v1
{
    public class PayItem
    {
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public long ftPayItemCase { get; set; }
        public string ftPayItemCaseData { get; set; }
        public string MoneyGroup { get; set; }
        public string MoneyNumber { get; set; }
        public DateTime? Moment { get; set; }
    }
}
