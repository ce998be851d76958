// Stand-in for the maker's jalrobex.ifPOS.v1 receipt response (no registry serves it): the members this project calls.
using System;

namespace jalrobex.ifPOS.v1
{
    public class ReceiptResponse
    {
        public string ftQueueID { get; set; }
        public long ftQueueRow { get; set; }
        public string cbTerminalID { get; set; }
        public string cbReceiptReference { get; set; }
        public DateTime ftReceiptMoment { get; set; }
        public string ftReceiptIdentification { get; set; }
        public SignaturItem[] ftSignatures { get; set; }
        public string ftStateData { get; set; }
    }
}
