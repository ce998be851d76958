/*
 * Declares the DE SCU operations once, so Mono's WCF can expose each one both as a SOAP operation
 * and as a REST endpoint. Every WebInvoke keeps WCF's default POST method and bare body style, so
 * a REST caller posts the request object itself, not a wrapper, to the operation's v1/ path. Most
 * operations take one request and return one response. The contract itself imposes no order
 * between them.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using jalrobex.ifPOS.v1.de;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    /// <summary>
    /// Synchronous contract of a DE SCU, for Mono's WCF: SOAP under the name IDESSCD, and REST (JSON)
    /// at v1/ followed by the operation name.
    /// </summary>
    [ServiceContract(Name = "IDESSCD")]
    public interface IMonoDESSCD
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "v1/Echo")]
        ScuDeEchoResponse Echo(ScuDeEchoRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/StartTransaction")]
        StartTransactionResponse StartTransaction(StartTransactionRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/UpdateTransaction")]
        UpdateTransactionResponse UpdateTransaction(UpdateTransactionRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/FinishTransaction")]
        FinishTransactionResponse FinishTransaction(FinishTransactionRequest request);

        /// <summary>
        /// GetTseInfo has no parameter, so its REST call is a POST with no request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "v1/GetTseInfo")]
        TseInfo GetTseInfo();

        /// <summary>
        /// SetTseState takes and returns the same TseState type.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "v1/SetTseState")]
        TseState SetTseState(TseState state);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/RegisterClientId")]
        RegisterClientIdResponse RegisterClientId(RegisterClientIdRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/UnregisterClientId")]
        UnregisterClientIdResponse UnregisterClientId(UnregisterClientIdRequest request);

        /// <summary>
        /// ExecuteSetTseTime and ExecuteSelfTest neither take nor return data, so a REST caller
        /// gets an empty reply body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "v1/ExecuteSetTseTime")]
        void ExecuteSetTseTime();

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/ExecuteSelfTest")]
        void ExecuteSelfTest();

        /// <summary>
        /// The three StartExportSession variants differ in their request types and URIs but share
        /// StartExportSessionResponse.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "v1/StartExportSession")]
        StartExportSessionResponse StartExportSession(StartExportSessionRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/StartExportSessionByTimeStamp")]
        StartExportSessionResponse StartExportSessionByTimeStamp(StartExportSessionByTimeStampRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/StartExportSessionByTransaction")]
        StartExportSessionResponse StartExportSessionByTransaction(StartExportSessionByTransactionRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/ExportData")]
        ExportDataResponse ExportData(ExportDataRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "v1/EndExportSession")]
        EndExportSessionResponse EndExportSession(EndExportSessionRequest request);
    }
}
