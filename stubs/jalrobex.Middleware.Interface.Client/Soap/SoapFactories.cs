// Stand-in for the maker's jalrobex.Middleware.Interface.Client.Soap factories (no registry serves them): the members this project calls, not yet connected.
using System;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;

namespace jalrobex.Middleware.Interface.Client.Soap
{
    public static class SoapPosFactory
    {
        public static Task<IPOS> CreatePosAsync(ClientOptions options) => throw new NotImplementedException("SOAP clients are not connected yet.");
    }

    public static class SoapDESSCDFactory
    {
        public static Task<IDESSCD> CreateSSCDAsync(ClientOptions options) => throw new NotImplementedException("SOAP clients are not connected yet.");
    }

    public static class SoapMESSCDFactory
    {
        public static Task<IMESSCD> CreateSSCDAsync(ClientOptions options) => throw new NotImplementedException("SOAP clients are not connected yet.");
    }
}
