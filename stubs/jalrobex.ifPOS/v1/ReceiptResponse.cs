// Stand-in for the maker's jalrobex.ifPOS.v1 receipt response (no registry serves it): the members this project calls.
namespace jalrobex.ifPOS.v1
{
    public class ReceiptResponse
    {
        public string ftReceiptIdentification { get; set; }
        public SignaturItem[] ftSignatures { get; set; }
        public string ftStateData { get; set; }
    }
}
