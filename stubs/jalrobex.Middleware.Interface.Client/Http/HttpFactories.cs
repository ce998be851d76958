// Stand-in for the maker's jalrobex.Middleware.Interface.Client.Http factories (no registry serves them): REST clients of the routes the launcher hosts.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;
using jalrobex.Middleware.Interface.Client.Common.RetryLogic;
using Newtonsoft.Json;

namespace jalrobex.Middleware.Interface.Client.Http
{
    public class HttpPosClientOptions : ClientOptions { }

    public static class HttpPosFactory
    {
        public static Task<IPOS> CreatePosAsync(HttpPosClientOptions options) =>
            Task.FromResult(RetryProxy.Create<IPOS>(options.RetryPolicyOptions, () => new AsyncJournalPOSHelper(new HttpPos(options)), handler => new PosRetryProxyClient(handler)));
    }

    public static class HttpDESSCDFactory
    {
        public static Task<IDESSCD> CreateSSCDAsync(ClientOptions options) =>
            Task.FromResult(RetryProxy.Create<IDESSCD>(options.RetryPolicyOptions, () => new HttpDESSCD(options), handler => new DESSCDRetryProxyClient(handler)));
    }

    public static class HttpMESSCDFactory
    {
        public static Task<IMESSCD> CreateSSCDAsync(ClientOptions options) =>
            Task.FromResult(RetryProxy.Create<IMESSCD>(options.RetryPolicyOptions, () => new HttpMESSCD(options), handler => new MESSCDRetryProxyClient(handler)));
    }

    /// <summary>Wraps a POS client; the v1 calls it holds pass through unchanged.</summary>
    public class AsyncJournalPOSHelper : IPOS
    {
        private readonly IPOS _pos;

        public AsyncJournalPOSHelper(IPOS pos)
        {
            _pos = pos;
        }

        public Task<EchoResponse> EchoAsync(EchoRequest message) => _pos.EchoAsync(message);

        public Task<ReceiptResponse> SignAsync(ReceiptRequest request) => _pos.SignAsync(request);
    }

    /// <summary>
    /// Posts each request as JSON to v1/{operation} below the URL (an operation without one gets "{}": Mono's
    /// WCF fails on an empty JSON body) and reads the JSON answer. Dates go out as "\/Date(ms)\/", the form
    /// WCF's JSON serializer reads.
    /// </summary>
    internal abstract class HttpJsonClient : IDisposable
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
        private readonly HttpClient _httpClient;

        protected HttpJsonClient(ClientOptions options)
        {
            _httpClient = new HttpClient { BaseAddress = new Uri(options.Url.ToString().TrimEnd('/') + "/") };
        }

        protected async Task<T> PostAsync<T>(string operation, object request = null)
        {
            using (var content = new StringContent(JsonConvert.SerializeObject(request ?? new object(), JsonSettings), Encoding.UTF8, "application/json"))
            using (var response = await _httpClient.PostAsync("v1/" + operation, content).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase} from {_httpClient.BaseAddress}v1/{operation}: {body}");
                }
                return JsonConvert.DeserializeObject<T>(body, JsonSettings);
            }
        }

        public void Dispose() => _httpClient.Dispose();
    }

    internal class HttpPos : HttpJsonClient, IPOS
    {
        public HttpPos(ClientOptions options) : base(options) { }

        public Task<EchoResponse> EchoAsync(EchoRequest message) => PostAsync<EchoResponse>("Echo", message);
        public Task<ReceiptResponse> SignAsync(ReceiptRequest request) => PostAsync<ReceiptResponse>("Sign", request);
    }

    internal class HttpMESSCD : HttpJsonClient, IMESSCD
    {
        public HttpMESSCD(ClientOptions options) : base(options) { }

        public Task<ScuMeEchoResponse> EchoAsync(ScuMeEchoRequest request) => PostAsync<ScuMeEchoResponse>("Echo", request);
    }

    internal class HttpDESSCD : HttpJsonClient, IDESSCD
    {
        public HttpDESSCD(ClientOptions options) : base(options) { }

        public Task<ScuDeEchoResponse> EchoAsync(ScuDeEchoRequest request) => PostAsync<ScuDeEchoResponse>("Echo", request);
        public Task<StartTransactionResponse> StartTransactionAsync(StartTransactionRequest request) => PostAsync<StartTransactionResponse>("StartTransaction", request);
        public Task<UpdateTransactionResponse> UpdateTransactionAsync(UpdateTransactionRequest request) => PostAsync<UpdateTransactionResponse>("UpdateTransaction", request);
        public Task<FinishTransactionResponse> FinishTransactionAsync(FinishTransactionRequest request) => PostAsync<FinishTransactionResponse>("FinishTransaction", request);
        public Task<TseInfo> GetTseInfoAsync() => PostAsync<TseInfo>("GetTseInfo");
        public Task<TseState> SetTseStateAsync(TseState state) => PostAsync<TseState>("SetTseState", state);
        public Task<RegisterClientIdResponse> RegisterClientIdAsync(RegisterClientIdRequest request) => PostAsync<RegisterClientIdResponse>("RegisterClientId", request);
        public Task<UnregisterClientIdResponse> UnregisterClientIdAsync(UnregisterClientIdRequest request) => PostAsync<UnregisterClientIdResponse>("UnregisterClientId", request);
        public Task ExecuteSetTseTimeAsync() => PostAsync<object>("ExecuteSetTseTime");
        public Task ExecuteSelfTestAsync() => PostAsync<object>("ExecuteSelfTest");
        public Task<StartExportSessionResponse> StartExportSessionAsync(StartExportSessionRequest request) => PostAsync<StartExportSessionResponse>("StartExportSession", request);
        public Task<StartExportSessionResponse> StartExportSessionByTimeStampAsync(StartExportSessionByTimeStampRequest request) => PostAsync<StartExportSessionResponse>("StartExportSessionByTimeStamp", request);
        public Task<StartExportSessionResponse> StartExportSessionByTransactionAsync(StartExportSessionByTransactionRequest request) => PostAsync<StartExportSessionResponse>("StartExportSessionByTransaction", request);
        public Task<ExportDataResponse> ExportDataAsync(ExportDataRequest request) => PostAsync<ExportDataResponse>("ExportData", request);
        public Task<EndExportSessionResponse> EndExportSessionAsync(EndExportSessionRequest request) => PostAsync<EndExportSessionResponse>("EndExportSession", request);
    }
}
