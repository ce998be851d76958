// Stand-in for the maker's jalrobex.ifPOS.v1 signature item (no registry serves it): the members this project calls.
namespace jalrobex.ifPOS.v1
{
    public class SignaturItem
    {
        public long ftSignatureType { get; set; }
        public string Data { get; set; }
    }
}
