using System.ServiceModel;
using System.ServiceModel.Web;
using jalrobex.ifPOS.v1.me;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    /// <summary>
    /// Synchronous contract of an ME SCU, for Mono's WCF: SOAP under the name IMESSCD, and REST (JSON)
    /// at v1/Echo.
    /// </summary>
    [ServiceContract(Name = "IMESSCD")]
    public interface IMonoMESSCD
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "v1/Echo")]
        ScuMeEchoResponse Echo(ScuMeEchoRequest request);
    }
}
