// Stand-in for the maker's jalrobex.ifPOS.v1.de request, response and state types (no registry serves them): the members this project calls.
namespace jalrobex.ifPOS.v1.de
{
    public class ScuDeEchoRequest
    {
        public string Message { get; set; }
    }

    public class ScuDeEchoResponse { }
    public class StartTransactionRequest { }
    public class StartTransactionResponse { }
    public class UpdateTransactionRequest { }
    public class UpdateTransactionResponse { }
    public class FinishTransactionRequest { }
    public class FinishTransactionResponse { }
    public class TseInfo { }
    public class TseState { }
    public class RegisterClientIdRequest { }
    public class RegisterClientIdResponse { }
    public class UnregisterClientIdRequest { }
    public class UnregisterClientIdResponse { }
    public class StartExportSessionRequest { }
    public class StartExportSessionByTimeStampRequest { }
    public class StartExportSessionByTransactionRequest { }
    public class StartExportSessionResponse { }
    public class ExportDataRequest { }
    public class ExportDataResponse { }
    public class EndExportSessionRequest { }
    public class EndExportSessionResponse { }
}
