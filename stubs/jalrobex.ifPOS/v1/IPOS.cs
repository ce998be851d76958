// Stand-in for the maker's jalrobex.ifPOS.v1 POS interface (no registry serves it): the members this project calls.
using System.Threading.Tasks;
#if NETFRAMEWORK
using System.ServiceModel;
#endif

namespace jalrobex.ifPOS.v1
{
#if NETFRAMEWORK
    [ServiceContract]
#endif
    public interface IPOS
    {
#if NETFRAMEWORK
        [OperationContract]
#endif
        Task<EchoResponse> EchoAsync(EchoRequest message);

#if NETFRAMEWORK
        [OperationContract]
#endif
        Task<ReceiptResponse> SignAsync(ReceiptRequest request);
    }
}
