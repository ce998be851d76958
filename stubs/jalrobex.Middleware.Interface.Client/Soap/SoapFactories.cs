// Stand-in for the maker's jalrobex.Middleware.Interface.Client.Soap factories (no registry serves them): WCF clients of the SOAP contracts the launcher hosts.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;
using jalrobex.Middleware.Interface.Client.Common.RetryLogic;

namespace jalrobex.Middleware.Interface.Client.Soap
{
    public static class SoapPosFactory
    {
        public static Task<IPOS> CreatePosAsync(ClientOptions options) =>
            Task.FromResult(RetryProxy.Create<IPOS>(options.RetryPolicyOptions, () => new SoapPos(options), handler => new PosRetryProxyClient(handler)));
    }

    public static class SoapDESSCDFactory
    {
        public static Task<IDESSCD> CreateSSCDAsync(ClientOptions options) =>
            Task.FromResult(RetryProxy.Create<IDESSCD>(options.RetryPolicyOptions, () => new SoapDESSCD(options), handler => new DESSCDRetryProxyClient(handler)));
    }

    public static class SoapMESSCDFactory
    {
        public static Task<IMESSCD> CreateSSCDAsync(ClientOptions options) =>
            Task.FromResult(RetryProxy.Create<IMESSCD>(options.RetryPolicyOptions, () => new SoapMESSCD(options), handler => new MESSCDRetryProxyClient(handler)));
    }

    // The operations as the launcher hosts them: synchronous, named without "Async" (as WCF names a
    // task-based operation), in the contracts IPOS, IDESSCD and IMESSCD.
    [ServiceContract(Name = "IPOS")]
    internal interface IPOSSoap
    {
        [OperationContract] EchoResponse Echo(EchoRequest message);
        [OperationContract] ReceiptResponse Sign(ReceiptRequest request);
    }

    [ServiceContract(Name = "IMESSCD")]
    internal interface IMESSCDSoap
    {
        [OperationContract] ScuMeEchoResponse Echo(ScuMeEchoRequest request);
    }

    [ServiceContract(Name = "IDESSCD")]
    internal interface IDESSCDSoap
    {
        [OperationContract] ScuDeEchoResponse Echo(ScuDeEchoRequest request);
        [OperationContract] StartTransactionResponse StartTransaction(StartTransactionRequest request);
        [OperationContract] UpdateTransactionResponse UpdateTransaction(UpdateTransactionRequest request);
        [OperationContract] FinishTransactionResponse FinishTransaction(FinishTransactionRequest request);
        [OperationContract] TseInfo GetTseInfo();
        [OperationContract] TseState SetTseState(TseState state);
        [OperationContract] RegisterClientIdResponse RegisterClientId(RegisterClientIdRequest request);
        [OperationContract] UnregisterClientIdResponse UnregisterClientId(UnregisterClientIdRequest request);
        [OperationContract] void ExecuteSetTseTime();
        [OperationContract] void ExecuteSelfTest();
        [OperationContract] StartExportSessionResponse StartExportSession(StartExportSessionRequest request);
        [OperationContract] StartExportSessionResponse StartExportSessionByTimeStamp(StartExportSessionByTimeStampRequest request);
        [OperationContract] StartExportSessionResponse StartExportSessionByTransaction(StartExportSessionByTransactionRequest request);
        [OperationContract] ExportDataResponse ExportData(ExportDataRequest request);
        [OperationContract] EndExportSessionResponse EndExportSession(EndExportSessionRequest request);
    }

    /// <summary>A WCF channel to the URL (BasicHttpBinding for http and https, else by scheme); each call runs on the thread pool.</summary>
    internal abstract class SoapClient<TChannel> : IDisposable
    {
        private readonly ChannelFactory<TChannel> _channelFactory;
        private readonly TChannel _channel;

        protected SoapClient(ClientOptions options)
        {
            _channelFactory = new ChannelFactory<TChannel>(CreateBinding(options.Url), new EndpointAddress(options.Url));
            _channel = _channelFactory.CreateChannel();
        }

        private static Binding CreateBinding(Uri url)
        {
            switch (url.Scheme)
            {
                case "net.tcp":
                    return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
                case "net.pipe":
                    return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
                default:
                    return new BasicHttpBinding(url.Scheme == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            }
        }

        protected Task<T> Call<T>(Func<TChannel, T> call) => Task.Run(() => call(_channel));

        protected Task Call(Action<TChannel> call) => Task.Run(() => call(_channel));

        public void Dispose() => _channelFactory.Abort();
    }

    internal class SoapPos : SoapClient<IPOSSoap>, IPOS
    {
        public SoapPos(ClientOptions options) : base(options) { }

        public Task<EchoResponse> EchoAsync(EchoRequest message) => Call(pos => pos.Echo(message));
        public Task<ReceiptResponse> SignAsync(ReceiptRequest request) => Call(pos => pos.Sign(request));
    }

    internal class SoapMESSCD : SoapClient<IMESSCDSoap>, IMESSCD
    {
        public SoapMESSCD(ClientOptions options) : base(options) { }

        public Task<ScuMeEchoResponse> EchoAsync(ScuMeEchoRequest request) => Call(sscd => sscd.Echo(request));
    }

    internal class SoapDESSCD : SoapClient<IDESSCDSoap>, IDESSCD
    {
        public SoapDESSCD(ClientOptions options) : base(options) { }

        public Task<ScuDeEchoResponse> EchoAsync(ScuDeEchoRequest request) => Call(sscd => sscd.Echo(request));
        public Task<StartTransactionResponse> StartTransactionAsync(StartTransactionRequest request) => Call(sscd => sscd.StartTransaction(request));
        public Task<UpdateTransactionResponse> UpdateTransactionAsync(UpdateTransactionRequest request) => Call(sscd => sscd.UpdateTransaction(request));
        public Task<FinishTransactionResponse> FinishTransactionAsync(FinishTransactionRequest request) => Call(sscd => sscd.FinishTransaction(request));
        public Task<TseInfo> GetTseInfoAsync() => Call(sscd => sscd.GetTseInfo());
        public Task<TseState> SetTseStateAsync(TseState state) => Call(sscd => sscd.SetTseState(state));
        public Task<RegisterClientIdResponse> RegisterClientIdAsync(RegisterClientIdRequest request) => Call(sscd => sscd.RegisterClientId(request));
        public Task<UnregisterClientIdResponse> UnregisterClientIdAsync(UnregisterClientIdRequest request) => Call(sscd => sscd.UnregisterClientId(request));
        public Task ExecuteSetTseTimeAsync() => Call(sscd => sscd.ExecuteSetTseTime());
        public Task ExecuteSelfTestAsync() => Call(sscd => sscd.ExecuteSelfTest());
        public Task<StartExportSessionResponse> StartExportSessionAsync(StartExportSessionRequest request) => Call(sscd => sscd.StartExportSession(request));
        public Task<StartExportSessionResponse> StartExportSessionByTimeStampAsync(StartExportSessionByTimeStampRequest request) => Call(sscd => sscd.StartExportSessionByTimeStamp(request));
        public Task<StartExportSessionResponse> StartExportSessionByTransactionAsync(StartExportSessionByTransactionRequest request) => Call(sscd => sscd.StartExportSessionByTransaction(request));
        public Task<ExportDataResponse> ExportDataAsync(ExportDataRequest request) => Call(sscd => sscd.ExportData(request));
        public Task<EndExportSessionResponse> EndExportSessionAsync(EndExportSessionRequest request) => Call(sscd => sscd.EndExportSession(request));
    }
}
