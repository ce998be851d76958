// Stand-in for the maker's jalrobex.ifPOS.v1.de request, response and state types (no registry serves them): the members this project calls.
using System;
using System.Collections.Generic;

namespace jalrobex.ifPOS.v1.de
{
    public class ScuDeEchoRequest
    {
        public string Message { get; set; }
    }

    public class ScuDeEchoResponse
    {
        public string Message { get; set; }
    }

    public class StartTransactionRequest
    {
        public string ClientId { get; set; }
        public string ProcessType { get; set; }
        public string ProcessDataBase64 { get; set; }
    }

    public class StartTransactionResponse
    {
        public long TransactionNumber { get; set; }
        public DateTime TimeStamp { get; set; }
        public TseSignatureData SignatureData { get; set; }
    }

    public class UpdateTransactionRequest
    {
        public long TransactionNumber { get; set; }
        public string ClientId { get; set; }
        public string ProcessType { get; set; }
        public string ProcessDataBase64 { get; set; }
    }

    public class UpdateTransactionResponse
    {
        public long TransactionNumber { get; set; }
        public TseSignatureData SignatureData { get; set; }
    }

    public class FinishTransactionRequest
    {
        public long TransactionNumber { get; set; }
        public string ClientId { get; set; }
        public string ProcessType { get; set; }
        public string ProcessDataBase64 { get; set; }
    }

    public class FinishTransactionResponse
    {
        public long TransactionNumber { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime TimeStamp { get; set; }
        public string ProcessType { get; set; }
        public string ProcessDataBase64 { get; set; }
        public TseSignatureData SignatureData { get; set; }
    }

    /// <summary>A signature of the device: its counter, algorithm, value and the public key that checks it.</summary>
    public class TseSignatureData
    {
        public long SignatureCounter { get; set; }
        public string SignatureAlgorithm { get; set; }
        public string SignatureBase64 { get; set; }
        public string PublicKeyBase64 { get; set; }
    }

    public class TseInfo
    {
        public string SerialNumberOctet { get; set; }
        public string PublicKeyBase64 { get; set; }
        public TseStates CurrentState { get; set; }
        public long SignatureCounter { get; set; }
        public long TransactionCounter { get; set; }
        public List<string> CurrentClientIds { get; set; }
        public List<long> CurrentStartedTransactionNumbers { get; set; }
    }

    public enum TseStates
    {
        Uninitialized,
        Initialized,
        Terminated
    }

    public class TseState
    {
        public TseStates CurrentState { get; set; }
    }

    public class RegisterClientIdRequest
    {
        public string ClientId { get; set; }
    }

    public class RegisterClientIdResponse
    {
        public List<string> ClientIds { get; set; }
    }

    public class UnregisterClientIdRequest
    {
        public string ClientId { get; set; }
    }

    public class UnregisterClientIdResponse
    {
        public List<string> ClientIds { get; set; }
    }

    public class StartExportSessionRequest
    {
        public string ClientId { get; set; }
    }

    public class StartExportSessionByTimeStampRequest
    {
        public string ClientId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    public class StartExportSessionByTransactionRequest
    {
        public string ClientId { get; set; }
        public long From { get; set; }
        public long To { get; set; }
    }

    public class StartExportSessionResponse
    {
        public string TokenId { get; set; }
        public string TseSerialNumberOctet { get; set; }
    }

    public class ExportDataRequest
    {
        public string TokenId { get; set; }
        public int MaxChunkSize { get; set; }
    }

    public class ExportDataResponse
    {
        public string TokenId { get; set; }
        public string ChunkBase64 { get; set; }
        public long TotalSize { get; set; }
        public bool EndOfFile { get; set; }
    }

    public class EndExportSessionRequest
    {
        public string TokenId { get; set; }
        public string Sha256ChecksumBase64 { get; set; }
        public bool Erase { get; set; }
    }

    public class EndExportSessionResponse
    {
        public string TokenId { get; set; }
        public bool IsValid { get; set; }
        public bool IsErased { get; set; }
    }
}
