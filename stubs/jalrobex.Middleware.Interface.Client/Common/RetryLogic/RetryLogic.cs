// Stand-in for the maker's jalrobex.Middleware.Interface.Client.Common.RetryLogic types (no registry serves them): the members this project calls, not yet retrying.
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;

namespace jalrobex.Middleware.Interface.Client.Common.RetryLogic
{
    public interface IProxyConnectionHandler<T> where T : class
    {
        Task ReconnectAsync();
        Task ForceReconnectAsync();
        Task<T> GetProxyAsync();
    }

    public class RetryPolicyHandler<T> where T : class
    {
        private readonly RetryPolicyOptions _options;
        private readonly IProxyConnectionHandler<T> _connectionHandler;

        public RetryPolicyHandler(RetryPolicyOptions options, IProxyConnectionHandler<T> connectionHandler)
        {
            _options = options;
            _connectionHandler = connectionHandler;
        }

        internal Task<T> GetProxyAsync() => _connectionHandler.GetProxyAsync();
    }

    public class PosRetryProxyClient : IPOS
    {
        private readonly RetryPolicyHandler<IPOS> _retryPolicyHandler;

        public PosRetryProxyClient(RetryPolicyHandler<IPOS> retryPolicyHandler)
        {
            _retryPolicyHandler = retryPolicyHandler;
        }

        public async Task<EchoResponse> EchoAsync(EchoRequest message) => await (await _retryPolicyHandler.GetProxyAsync()).EchoAsync(message);

        public async Task<ReceiptResponse> SignAsync(ReceiptRequest request) => await (await _retryPolicyHandler.GetProxyAsync()).SignAsync(request);
    }
}
