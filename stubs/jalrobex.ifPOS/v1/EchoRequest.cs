// Stand-in for the maker's jalrobex.ifPOS.v1 echo request (no registry serves it): the members this project calls.
namespace jalrobex.ifPOS.v1
{
    public class EchoRequest
    {
        public string Message { get; set; }
    }
}
