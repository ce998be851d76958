/*
 * Exposes the asynchronous signature-device interface through a synchronous one. Each method
 * passes its argument to the matching async call on the wrapped instance and blocks until that
 * call finishes. The wrapper keeps no state of its own beyond that instance, so call order and any
 * session rules are left to the device behind it.
 */
using jalrobex.ifPOS.v1.de;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    public class MonoDESSCD : IMonoDESSCD
    {
        /// <summary>
        /// Given at construction and used by every call. The constructor does not check it for
        /// null.
        /// </summary>
        private readonly IDESSCD _sscd;

        public MonoDESSCD(IDESSCD sscd)
        {
            _sscd = sscd;
        }

        public ScuDeEchoResponse Echo(ScuDeEchoRequest request)
        {
            // Result blocks the caller until the task ends. A failed task throws an
            // AggregateException that wraps the device's error, not the error itself.
            return _sscd.EchoAsync(request).Result;
        }

        public EndExportSessionResponse EndExportSession(EndExportSessionRequest request)
        {
            return _sscd.EndExportSessionAsync(request).Result;
        }

        public void ExecuteSelfTest()
        {
            // Wait blocks the same way for calls with no result. Failures also arrive wrapped in
            // an AggregateException.
            _sscd.ExecuteSelfTestAsync().Wait();
        }

        public void ExecuteSetTseTime()
        {
            _sscd.ExecuteSetTseTimeAsync().Wait();
        }

        public ExportDataResponse ExportData(ExportDataRequest request)
        {
            return _sscd.ExportDataAsync(request).Result;
        }

        public FinishTransactionResponse FinishTransaction(FinishTransactionRequest request)
        {
            return _sscd.FinishTransactionAsync(request).Result;
        }

        public TseInfo GetTseInfo()
        {
            return _sscd.GetTseInfoAsync().Result;
        }

        public RegisterClientIdResponse RegisterClientId(RegisterClientIdRequest request)
        {
            return _sscd.RegisterClientIdAsync(request).Result;
        }

        public TseState SetTseState(TseState state)
        {
            return _sscd.SetTseStateAsync(state).Result;
        }

        /// <summary>
        /// The three export-session starters differ only in request type, and all of them return
        /// the same response type.
        /// </summary>
        public StartExportSessionResponse StartExportSession(StartExportSessionRequest request)
        {
            return _sscd.StartExportSessionAsync(request).Result;
        }

        public StartExportSessionResponse StartExportSessionByTimeStamp(StartExportSessionByTimeStampRequest request)
        {
            return _sscd.StartExportSessionByTimeStampAsync(request).Result;
        }

        public StartExportSessionResponse StartExportSessionByTransaction(StartExportSessionByTransactionRequest request)
        {
            return _sscd.StartExportSessionByTransactionAsync(request).Result;
        }

        public StartTransactionResponse StartTransaction(StartTransactionRequest request)
        {
            return _sscd.StartTransactionAsync(request).Result;
        }

        public UnregisterClientIdResponse UnregisterClientId(UnregisterClientIdRequest request)
        {
            return _sscd.UnregisterClientIdAsync(request).Result;
        }

        public UpdateTransactionResponse UpdateTransaction(UpdateTransactionRequest request)
        {
            return _sscd.UpdateTransactionAsync(request).Result;
        }
    }
}
