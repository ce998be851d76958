/*
 * Sends Echo and Sign calls as JSON POSTs through one HttpClient kept for the object's lifetime,
 * and reads each reply body back into the response type with Newtonsoft.Json.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.Middleware.Interface.Client.Http;
using Newtonsoft.Json;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    /// <summary>
    /// REST client of a queue hosted through IMonoPos: posts JSON to v1/Echo and v1/Sign below the URL.
    /// </summary>
    public class MonoHttpPos : IPOS
    {
        private readonly HttpClient _httpClient;

        public MonoHttpPos(HttpPosClientOptions options)
        {
            _httpClient = new HttpClient { BaseAddress = new Uri(options.Url.ToString().TrimEnd('/') + "/") };
        }

        public Task<EchoResponse> EchoAsync(EchoRequest message) => PostAsync<EchoResponse>("v1/Echo", message);

        public Task<ReceiptResponse> SignAsync(ReceiptRequest request) => PostAsync<ReceiptResponse>("v1/Sign", request);

        private async Task<T> PostAsync<T>(string path, object request)
        {
            using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
            using (var response = await _httpClient.PostAsync(path, content).ConfigureAwait(false))
            {
                // The body is read before the status check, so a failed call's exception message
                // carries the server's text.
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase} from {_httpClient.BaseAddress}{path}: {body}");
                }
                // A successful reply with an empty body deserializes to null.
                return JsonConvert.DeserializeObject<T>(body);
            }
        }
    }
}
