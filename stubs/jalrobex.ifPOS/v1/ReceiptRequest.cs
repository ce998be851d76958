// Stand-in for the maker's jalrobex.ifPOS.v1 receipt request (no registry serves it): the members this project calls.
using System;

namespace jalrobex.ifPOS.v1
{
    public class ReceiptRequest
    {
        public string ftPosSystemId { get; set; }
        public string cbTerminalID { get; set; }
        public string cbReceiptReference { get; set; }
        public DateTime cbReceiptMoment { get; set; }
        public ChargeItem[] cbChargeItems { get; set; }
        public PayItem[] cbPayItems { get; set; }
        public long ftReceiptCase { get; set; }
        public string ftReceiptCaseData { get; set; }
        public string cbPreviousReceiptReference { get; set; }
        public string cbUser { get; set; }
        public string cbArea { get; set; }
        public string cbCustomer { get; set; }
    }
}
