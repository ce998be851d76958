// Stand-in for the maker's jalrobex.Middleware.Interface.Client.Http factories (no registry serves them): the members this project calls, not yet connected.
using System;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;

namespace jalrobex.Middleware.Interface.Client.Http
{
    public class HttpPosClientOptions : ClientOptions { }

    public static class HttpPosFactory
    {
        public static Task<IPOS> CreatePosAsync(HttpPosClientOptions options) => throw new NotImplementedException("REST clients are not connected yet.");
    }

    public static class HttpDESSCDFactory
    {
        public static Task<IDESSCD> CreateSSCDAsync(ClientOptions options) => throw new NotImplementedException("REST clients are not connected yet.");
    }

    public static class HttpMESSCDFactory
    {
        public static Task<IMESSCD> CreateSSCDAsync(ClientOptions options) => throw new NotImplementedException("REST clients are not connected yet.");
    }

    /// <summary>Wraps a POS client; its journal handling comes with the client transports.</summary>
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
}
