using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using jalrobex.ifPOS.v1;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    /// <summary>
    /// Synchronous contract of a v1 queue, for Mono's WCF: SOAP under the name IPOS, and REST (JSON)
    /// at v1/Echo, v1/Sign and v1/Journal.
    /// </summary>
    [ServiceContract(Name = "IPOS")]
    public interface IMonoPos
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "v1/Echo")]
        EchoResponse Echo(EchoRequest message);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/Sign")]
        ReceiptResponse Sign(ReceiptRequest request);

        [OperationContract]
        [WebGet(UriTemplate = "v1/Journal?type={ftJournalType}&from={from}&to={to}")]
        Stream Journal(long ftJournalType, long from, long to);
    }
}
