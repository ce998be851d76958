// Stand-in for the maker's jalrobex.Middleware.Interface.Client.Common.RetryLogic types (no registry serves them): the members this project calls.
using System;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.ifPOS.v1.me;

namespace jalrobex.Middleware.Interface.Client.Common.RetryLogic
{
    public interface IProxyConnectionHandler<T> where T : class
    {
        Task ReconnectAsync();
        Task ForceReconnectAsync();
        Task<T> GetProxyAsync();
    }

    /// <summary>Creates the proxy on first use and creates it anew on a reconnect.</summary>
    internal class ProxyConnectionHandler<T> : IProxyConnectionHandler<T> where T : class
    {
        private readonly Func<T> _createProxy;
        private T _proxy;

        public ProxyConnectionHandler(Func<T> createProxy)
        {
            _createProxy = createProxy;
        }

        public Task ReconnectAsync() => ForceReconnectAsync();

        public Task ForceReconnectAsync()
        {
            (_proxy as IDisposable)?.Dispose();
            _proxy = _createProxy();
            return Task.CompletedTask;
        }

        public async Task<T> GetProxyAsync()
        {
            if (_proxy == null)
            {
                await ForceReconnectAsync();
            }
            return _proxy;
        }
    }

    /// <summary>
    /// Runs a call on the proxy, each try limited to ClientTimeout; a failed try is retried Retries times,
    /// DelayBetweenRetries apart and over a new connection. The last failure is thrown.
    /// </summary>
    public class RetryPolicyHandler<T> where T : class
    {
        private readonly RetryPolicyOptions _options;
        private readonly IProxyConnectionHandler<T> _connectionHandler;

        public RetryPolicyHandler(RetryPolicyOptions options, IProxyConnectionHandler<T> connectionHandler)
        {
            _options = options;
            _connectionHandler = connectionHandler;
        }

        public async Task<TResult> ProxyCall<TResult>(Func<T, Task<TResult>> call)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    var task = call(await _connectionHandler.GetProxyAsync());
                    if (await Task.WhenAny(task, Task.Delay(_options.ClientTimeout)) != task)
                    {
                        throw new TimeoutException($"The call did not answer within {_options.ClientTimeout}.");
                    }
                    return await task;
                }
                catch (Exception) when (attempt < _options.Retries)
                {
                    await Task.Delay(_options.DelayBetweenRetries);
                    await _connectionHandler.ReconnectAsync();
                }
            }
        }

        public Task ProxyCall(Func<T, Task> call) => ProxyCall(async proxy =>
        {
            await call(proxy);
            return true;
        });
    }

    public class PosRetryProxyClient : IPOS
    {
        private readonly RetryPolicyHandler<IPOS> _retryPolicyHandler;

        public PosRetryProxyClient(RetryPolicyHandler<IPOS> retryPolicyHandler)
        {
            _retryPolicyHandler = retryPolicyHandler;
        }

        public Task<EchoResponse> EchoAsync(EchoRequest message) => _retryPolicyHandler.ProxyCall(pos => pos.EchoAsync(message));

        public Task<ReceiptResponse> SignAsync(ReceiptRequest request) => _retryPolicyHandler.ProxyCall(pos => pos.SignAsync(request));
    }

    public class DESSCDRetryProxyClient : IDESSCD
    {
        private readonly RetryPolicyHandler<IDESSCD> _retryPolicyHandler;

        public DESSCDRetryProxyClient(RetryPolicyHandler<IDESSCD> retryPolicyHandler)
        {
            _retryPolicyHandler = retryPolicyHandler;
        }

        public Task<ScuDeEchoResponse> EchoAsync(ScuDeEchoRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.EchoAsync(request));
        public Task<StartTransactionResponse> StartTransactionAsync(StartTransactionRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.StartTransactionAsync(request));
        public Task<UpdateTransactionResponse> UpdateTransactionAsync(UpdateTransactionRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.UpdateTransactionAsync(request));
        public Task<FinishTransactionResponse> FinishTransactionAsync(FinishTransactionRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.FinishTransactionAsync(request));
        public Task<TseInfo> GetTseInfoAsync() => _retryPolicyHandler.ProxyCall(sscd => sscd.GetTseInfoAsync());
        public Task<TseState> SetTseStateAsync(TseState state) => _retryPolicyHandler.ProxyCall(sscd => sscd.SetTseStateAsync(state));
        public Task<RegisterClientIdResponse> RegisterClientIdAsync(RegisterClientIdRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.RegisterClientIdAsync(request));
        public Task<UnregisterClientIdResponse> UnregisterClientIdAsync(UnregisterClientIdRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.UnregisterClientIdAsync(request));
        public Task ExecuteSetTseTimeAsync() => _retryPolicyHandler.ProxyCall(sscd => sscd.ExecuteSetTseTimeAsync());
        public Task ExecuteSelfTestAsync() => _retryPolicyHandler.ProxyCall(sscd => sscd.ExecuteSelfTestAsync());
        public Task<StartExportSessionResponse> StartExportSessionAsync(StartExportSessionRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.StartExportSessionAsync(request));
        public Task<StartExportSessionResponse> StartExportSessionByTimeStampAsync(StartExportSessionByTimeStampRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.StartExportSessionByTimeStampAsync(request));
        public Task<StartExportSessionResponse> StartExportSessionByTransactionAsync(StartExportSessionByTransactionRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.StartExportSessionByTransactionAsync(request));
        public Task<ExportDataResponse> ExportDataAsync(ExportDataRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.ExportDataAsync(request));
        public Task<EndExportSessionResponse> EndExportSessionAsync(EndExportSessionRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.EndExportSessionAsync(request));
    }

    public class MESSCDRetryProxyClient : IMESSCD
    {
        private readonly RetryPolicyHandler<IMESSCD> _retryPolicyHandler;

        public MESSCDRetryProxyClient(RetryPolicyHandler<IMESSCD> retryPolicyHandler)
        {
            _retryPolicyHandler = retryPolicyHandler;
        }

        public Task<ScuMeEchoResponse> EchoAsync(ScuMeEchoRequest request) => _retryPolicyHandler.ProxyCall(sscd => sscd.EchoAsync(request));
    }

    /// <summary>The client as the factories hand it out: behind the retry policy when one is given.</summary>
    internal static class RetryProxy
    {
        public static T Create<T>(RetryPolicyOptions options, Func<T> createProxy, Func<RetryPolicyHandler<T>, T> createRetryClient) where T : class
        {
            return options == null ? createProxy() : createRetryClient(new RetryPolicyHandler<T>(options, new ProxyConnectionHandler<T>(createProxy)));
        }
    }
}
