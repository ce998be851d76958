// Stand-in for the maker's jalrobex.ifPOS.v1.de signature device interface (no registry serves it): the members this project calls.
using System.Threading.Tasks;

namespace jalrobex.ifPOS.v1.de
{
    public interface IDESSCD
    {
        Task<ScuDeEchoResponse> EchoAsync(ScuDeEchoRequest request);
        Task<StartTransactionResponse> StartTransactionAsync(StartTransactionRequest request);
        Task<UpdateTransactionResponse> UpdateTransactionAsync(UpdateTransactionRequest request);
        Task<FinishTransactionResponse> FinishTransactionAsync(FinishTransactionRequest request);
        Task<TseInfo> GetTseInfoAsync();
        Task<TseState> SetTseStateAsync(TseState state);
        Task<RegisterClientIdResponse> RegisterClientIdAsync(RegisterClientIdRequest request);
        Task<UnregisterClientIdResponse> UnregisterClientIdAsync(UnregisterClientIdRequest request);
        Task ExecuteSetTseTimeAsync();
        Task ExecuteSelfTestAsync();
        Task<StartExportSessionResponse> StartExportSessionAsync(StartExportSessionRequest request);
        Task<StartExportSessionResponse> StartExportSessionByTimeStampAsync(StartExportSessionByTimeStampRequest request);
        Task<StartExportSessionResponse> StartExportSessionByTransactionAsync(StartExportSessionByTransactionRequest request);
        Task<ExportDataResponse> ExportDataAsync(ExportDataRequest request);
        Task<EndExportSessionResponse> EndExportSessionAsync(EndExportSessionRequest request);
    }
}
