// Stand-in for a German signature device (TSE) behind IDESSCD: numbers transactions and signs them from their data with an RSA key of its own, kept in memory with its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1.de;

namespace jalrobex.Middleware.SCU.DE.InMemory
{
    public class InMemoryDESSCD : IDESSCD, IDisposable
    {
        private const string SignatureAlgorithm = "SHA256withRSA";

        private readonly RSACryptoServiceProvider _key = new RSACryptoServiceProvider(2048);
        private readonly string _publicKeyBase64;
        private readonly string _serialNumberOctet;
        private readonly object _lock = new object();
        private readonly List<string> _clientIds = new List<string>();
        private readonly Dictionary<long, LogEntry> _startedTransactions = new Dictionary<long, LogEntry>();
        private readonly List<LogEntry> _log = new List<LogEntry>();
        private readonly Dictionary<string, Export> _exports = new Dictionary<string, Export>();
        private TseStates _state = TseStates.Initialized;
        private long _transactionCounter;
        private long _signatureCounter;

        /// <summary>A device of a package below 1.3.1, created by the launcher with its configuration.</summary>
        public InMemoryDESSCD(Dictionary<string, object> configuration) : this()
        {
        }

        public InMemoryDESSCD()
        {
            var publicKey = _key.ExportParameters(false).Modulus;
            _publicKeyBase64 = Convert.ToBase64String(publicKey);
            using (var sha256 = SHA256.Create())
            {
                _serialNumberOctet = BitConverter.ToString(sha256.ComputeHash(publicKey)).Replace("-", "");
            }
        }

        public Task<ScuDeEchoResponse> EchoAsync(ScuDeEchoRequest request) => Task.FromResult(new ScuDeEchoResponse { Message = request.Message });

        public Task<StartTransactionResponse> StartTransactionAsync(StartTransactionRequest request)
        {
            lock (_lock)
            {
                CheckClient(request.ClientId);
                var number = ++_transactionCounter;
                var time = DateTime.UtcNow;
                var signature = Sign("StartTransaction", number, time, request.ClientId, request.ProcessType, request.ProcessDataBase64);
                // The start's log entry holds the client and start time that update and finish check.
                _startedTransactions[number] = _log.Last();
                return Task.FromResult(new StartTransactionResponse { TransactionNumber = number, TimeStamp = time, SignatureData = signature });
            }
        }

        public Task<UpdateTransactionResponse> UpdateTransactionAsync(UpdateTransactionRequest request)
        {
            lock (_lock)
            {
                CheckTransaction(request.TransactionNumber, request.ClientId);
                var signature = Sign("UpdateTransaction", request.TransactionNumber, DateTime.UtcNow, request.ClientId, request.ProcessType, request.ProcessDataBase64);
                return Task.FromResult(new UpdateTransactionResponse { TransactionNumber = request.TransactionNumber, SignatureData = signature });
            }
        }

        public Task<FinishTransactionResponse> FinishTransactionAsync(FinishTransactionRequest request)
        {
            lock (_lock)
            {
                var startTime = CheckTransaction(request.TransactionNumber, request.ClientId);
                var time = DateTime.UtcNow;
                var signature = Sign("FinishTransaction", request.TransactionNumber, time, request.ClientId, request.ProcessType, request.ProcessDataBase64);
                _startedTransactions.Remove(request.TransactionNumber);
                return Task.FromResult(new FinishTransactionResponse
                {
                    TransactionNumber = request.TransactionNumber,
                    StartTime = startTime,
                    TimeStamp = time,
                    ProcessType = request.ProcessType,
                    ProcessDataBase64 = request.ProcessDataBase64,
                    SignatureData = signature
                });
            }
        }

        public Task<TseInfo> GetTseInfoAsync()
        {
            lock (_lock)
            {
                return Task.FromResult(new TseInfo
                {
                    SerialNumberOctet = _serialNumberOctet,
                    PublicKeyBase64 = _publicKeyBase64,
                    CurrentState = _state,
                    SignatureCounter = _signatureCounter,
                    TransactionCounter = _transactionCounter,
                    CurrentClientIds = _clientIds.ToList(),
                    CurrentStartedTransactionNumbers = _startedTransactions.Keys.ToList()
                });
            }
        }

        /// <summary>A terminated device stays terminated.</summary>
        public Task<TseState> SetTseStateAsync(TseState state)
        {
            lock (_lock)
            {
                if (_state != TseStates.Terminated)
                {
                    _state = state.CurrentState;
                }
                return Task.FromResult(new TseState { CurrentState = _state });
            }
        }

        public Task<RegisterClientIdResponse> RegisterClientIdAsync(RegisterClientIdRequest request)
        {
            lock (_lock)
            {
                if (!_clientIds.Contains(request.ClientId))
                {
                    _clientIds.Add(request.ClientId);
                }
                return Task.FromResult(new RegisterClientIdResponse { ClientIds = _clientIds.ToList() });
            }
        }

        public Task<UnregisterClientIdResponse> UnregisterClientIdAsync(UnregisterClientIdRequest request)
        {
            lock (_lock)
            {
                _clientIds.Remove(request.ClientId);
                return Task.FromResult(new UnregisterClientIdResponse { ClientIds = _clientIds.ToList() });
            }
        }

        // The device keeps no clock of its own and tests nothing beyond its key, which it holds from the start.
        public Task ExecuteSetTseTimeAsync() => Task.CompletedTask;

        public Task ExecuteSelfTestAsync() => Task.CompletedTask;

        public Task<StartExportSessionResponse> StartExportSessionAsync(StartExportSessionRequest request) => StartExport(request.ClientId, entry => true);

        public Task<StartExportSessionResponse> StartExportSessionByTimeStampAsync(StartExportSessionByTimeStampRequest request) =>
            StartExport(request.ClientId, entry => entry.Time >= request.From.ToUniversalTime() && entry.Time <= request.To.ToUniversalTime());

        public Task<StartExportSessionResponse> StartExportSessionByTransactionAsync(StartExportSessionByTransactionRequest request) =>
            StartExport(request.ClientId, entry => entry.TransactionNumber >= request.From && entry.TransactionNumber <= request.To);

        /// <summary>The next chunk of the export, at most MaxChunkSize bytes (the rest when that is 0).</summary>
        public Task<ExportDataResponse> ExportDataAsync(ExportDataRequest request)
        {
            lock (_lock)
            {
                var export = GetExport(request.TokenId);
                var length = request.MaxChunkSize > 0 ? Math.Min(request.MaxChunkSize, export.Data.Length - export.Position) : export.Data.Length - export.Position;
                var chunk = Convert.ToBase64String(export.Data, export.Position, length);
                export.Position += length;
                return Task.FromResult(new ExportDataResponse { TokenId = request.TokenId, ChunkBase64 = chunk, TotalSize = export.Data.Length, EndOfFile = export.Position == export.Data.Length });
            }
        }

        /// <summary>Valid when the checksum is the SHA-256 of the exported data; only a valid export is erased from the log.</summary>
        public Task<EndExportSessionResponse> EndExportSessionAsync(EndExportSessionRequest request)
        {
            lock (_lock)
            {
                var export = GetExport(request.TokenId);
                _exports.Remove(request.TokenId);
                bool isValid;
                using (var sha256 = SHA256.Create())
                {
                    isValid = Convert.ToBase64String(sha256.ComputeHash(export.Data)) == request.Sha256ChecksumBase64;
                }
                var isErased = isValid && request.Erase;
                if (isErased)
                {
                    _log.RemoveAll(export.Entries.Contains);
                }
                return Task.FromResult(new EndExportSessionResponse { TokenId = request.TokenId, IsValid = isValid, IsErased = isErased });
            }
        }

        public void Dispose() => _key.Dispose();

        private void CheckClient(string clientId)
        {
            if (_state != TseStates.Initialized)
            {
                throw new InvalidOperationException($"The TSE is {_state}, not Initialized.");
            }
            if (!_clientIds.Contains(clientId))
            {
                throw new InvalidOperationException($"The client id {clientId} is not registered.");
            }
        }

        private DateTime CheckTransaction(long transactionNumber, string clientId)
        {
            CheckClient(clientId);
            if (!_startedTransactions.TryGetValue(transactionNumber, out var started) || started.ClientId != clientId)
            {
                throw new InvalidOperationException($"The transaction {transactionNumber} was not started by client {clientId}.");
            }
            return started.Time;
        }

        /// <summary>Signs the log message of an operation, counting the signature, and keeps it in the log.</summary>
        private TseSignatureData Sign(string operation, long transactionNumber, DateTime time, string clientId, string processType, string processDataBase64)
        {
            var counter = ++_signatureCounter;
            var entry = new LogEntry { Operation = operation, TransactionNumber = transactionNumber, SignatureCounter = counter, Time = time, ClientId = clientId, ProcessType = processType, ProcessDataBase64 = processDataBase64 };
            entry.SignatureBase64 = Convert.ToBase64String(_key.SignData(Encoding.UTF8.GetBytes(entry.Message(_serialNumberOctet)), CryptoConfig.MapNameToOID("SHA256")));
            _log.Add(entry);
            return new TseSignatureData { SignatureCounter = counter, SignatureAlgorithm = SignatureAlgorithm, SignatureBase64 = entry.SignatureBase64, PublicKeyBase64 = _publicKeyBase64 };
        }

        private Task<StartExportSessionResponse> StartExport(string clientId, Func<LogEntry, bool> filter)
        {
            lock (_lock)
            {
                var entries = _log.Where(entry => (string.IsNullOrEmpty(clientId) || entry.ClientId == clientId) && filter(entry)).ToList();
                var data = Encoding.UTF8.GetBytes(string.Concat(entries.Select(entry => entry.Message(_serialNumberOctet) + ";" + entry.SignatureBase64 + "\n")));
                var tokenId = Guid.NewGuid().ToString();
                _exports[tokenId] = new Export { Data = data, Entries = entries };
                return Task.FromResult(new StartExportSessionResponse { TokenId = tokenId, TseSerialNumberOctet = _serialNumberOctet });
            }
        }

        private Export GetExport(string tokenId)
        {
            if (!_exports.TryGetValue(tokenId, out var export))
            {
                throw new InvalidOperationException($"No export session {tokenId}.");
            }
            return export;
        }

        private class Export
        {
            public byte[] Data { get; set; }
            public List<LogEntry> Entries { get; set; }
            public int Position { get; set; }
        }

        private class LogEntry
        {
            public string Operation { get; set; }
            public long TransactionNumber { get; set; }
            public long SignatureCounter { get; set; }
            public DateTime Time { get; set; }
            public string ClientId { get; set; }
            public string ProcessType { get; set; }
            public string ProcessDataBase64 { get; set; }
            public string SignatureBase64 { get; set; }

            /// <summary>What is signed: the device, the operation and the transaction's data.</summary>
            public string Message(string serialNumberOctet) =>
                string.Join(";", serialNumberOctet, Operation, TransactionNumber, SignatureCounter, Time.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture), ClientId, ProcessType, ProcessDataBase64);
        }
    }
}
