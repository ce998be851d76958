// Stand-in for the maker's jalrobex.ifPOS.v0 POS interface of the older queues (no registry serves it): the members this project calls.
using System.IO;
#if NETFRAMEWORK
using System.ServiceModel;
#endif

namespace jalrobex.ifPOS.v0
{
#if NETFRAMEWORK
    [ServiceContract]
#endif
    public interface IPOS
    {
#if NETFRAMEWORK
        [OperationContract]
#endif
        string Echo(string message);

#if NETFRAMEWORK
        [OperationContract]
#endif
        Stream Journal(long ftJournalType, long from, long to);
    }
}
