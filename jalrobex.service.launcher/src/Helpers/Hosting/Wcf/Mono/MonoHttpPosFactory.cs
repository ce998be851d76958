/*
 * Builds the HTTP POS client. The raw client is wrapped in AsyncJournalPOSHelper and held by a
 * fixed connection handler. It is wrapped in retry logic only when retry options are set.
 */
using System;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.Middleware.Interface.Client.Common.RetryLogic;
using jalrobex.Middleware.Interface.Client.Http;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    public static class MonoHttpPosFactory
    {
        public static async Task<IPOS> CreatePosAsync(HttpPosClientOptions options)
        {
            var connectionHandler = new HttpProxyConnectionHandler<IPOS>(new AsyncJournalPOSHelper(new MonoHttpPos(options)));
            if (options.RetryPolicyOptions != null)
            {
                return new PosRetryProxyClient(new RetryPolicyHandler<IPOS>(options.RetryPolicyOptions, connectionHandler));
            }
            // Without retry options, the wrapped client is returned directly.
            return await connectionHandler.GetProxyAsync();
        }
    }
}
