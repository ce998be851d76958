/*
 * Wraps one fixed proxy so that code expecting a reconnectable connection can use it. Reconnect
 * calls do nothing, and every request returns the same instance.
 */
using System;
using System.Threading.Tasks;
using jalrobex.Middleware.Interface.Client.Common.RetryLogic;

namespace jalrobex.service.launcher.Helpers.Hosting.Wcf.Mono
{
    internal class HttpProxyConnectionHandler<T> : IProxyConnectionHandler<T> where T : class
    {
        private readonly T _proxy;

        public HttpProxyConnectionHandler(T proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// There is nothing to reconnect, so both reconnect methods complete at once.
        /// </summary>
        public Task ForceReconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task ReconnectAsync()
        {
            return Task.CompletedTask;
        }

        public async Task<T> GetProxyAsync()
        {
            return await Task.FromResult(_proxy);
        }
    }

}
