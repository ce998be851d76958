// Stand-in for the maker's jalrobex.ifPOS.v1.me signature device interface (no registry serves it): the members this project calls.
using System.Threading.Tasks;

namespace jalrobex.ifPOS.v1.me
{
    public interface IMESSCD
    {
        Task<ScuMeEchoResponse> EchoAsync(ScuMeEchoRequest request);
    }

    public class ScuMeEchoRequest
    {
        public string Message { get; set; }
    }

    public class ScuMeEchoResponse
    {
        public string Message { get; set; }
    }
}
