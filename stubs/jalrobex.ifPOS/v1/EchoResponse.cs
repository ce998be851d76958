// Stand-in for the maker's jalrobex.ifPOS.v1 echo response (no registry serves it): the members this project calls.
namespace jalrobex.ifPOS.v1
{
    public class EchoResponse
    {
        public string Message { get; set; }
    }
}
