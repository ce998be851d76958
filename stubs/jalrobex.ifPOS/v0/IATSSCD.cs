// Stand-in for the maker's jalrobex.ifPOS.v0 signature device interface (no registry serves it): the members this project calls.
#if NETFRAMEWORK
using System.ServiceModel;
#endif

namespace jalrobex.ifPOS.v0
{
#if NETFRAMEWORK
    [ServiceContract]
#endif
    public interface IATSSCD
    {
#if NETFRAMEWORK
        [OperationContract]
#endif
        string Echo(string message);
    }
}
