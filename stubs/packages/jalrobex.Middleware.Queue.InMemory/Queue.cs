// Stand-in for a jalrobex middleware queue: echoes, numbers each receipt per queue, signs it through its DE SCU when one is configured, reports it through OnMessage and keeps it as its journal; its creation is reported as telemetry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;
using jalrobex.ifPOS.v1.de;
using jalrobex.Middleware.Abstractions;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace jalrobex.Middleware.Queue.InMemory
{
    public class Queue : IPOS, ifPOS.v0.IPOS
    {
        private readonly Guid _id;
        private readonly Action<string> _onMessage;
        private readonly List<ReceiptResponse> _journal = new List<ReceiptResponse>();
        private readonly IDESSCD _scu;
        private bool _scuClientRegistered;

        /// <summary>A queue below 1.3, created by the launcher with its id and configuration.</summary>
        public Queue(Guid id, Dictionary<string, object> configuration) : this(id, configuration, null)
        {
        }

        /// <summary>With "scuurl" in the configuration (rest:// for REST, else SOAP) each receipt is signed by that DE SCU.</summary>
        public Queue(Guid id, Dictionary<string, object> configuration, IClientFactory<IDESSCD> scuClientFactory)
        {
            _id = id;
            new TelemetryClient(TelemetryConfiguration.Active).TrackEvent("QueueCreated");
            _onMessage = configuration != null && configuration.TryGetValue("OnMessage", out var onMessage) ? onMessage as Action<string> : null;
            if (scuClientFactory != null && configuration.TryGetValue("scuurl", out var scuUrl))
            {
                _scu = scuClientFactory.CreateClient(new ClientConfiguration { Url = scuUrl.ToString(), UrlType = scuUrl.ToString().StartsWith("rest://") ? "rest" : "soap" });
            }
        }

        public Task<EchoResponse> EchoAsync(EchoRequest message) => Task.FromResult(new EchoResponse { Message = message.Message });

        public string Echo(string message) => message;

        public async Task<ReceiptResponse> SignAsync(ReceiptRequest request)
        {
            var signatures = _scu == null ? new SignaturItem[0] : await SignThroughScuAsync(request);
            ReceiptResponse response;
            lock (_journal)
            {
                var row = _journal.Count + 1;
                response = new ReceiptResponse
                {
                    ftQueueID = _id.ToString(),
                    ftQueueRow = row,
                    cbTerminalID = request.cbTerminalID,
                    cbReceiptReference = request.cbReceiptReference,
                    ftReceiptMoment = DateTime.UtcNow,
                    ftReceiptIdentification = $"ft{row:X}#",
                    ftSignatures = signatures
                };
                _journal.Add(response);
            }
            _onMessage?.Invoke(ToJson(response));
            return response;
        }

        /// <summary>
        /// Starts and finishes a transaction on the SCU (registering the queue as its client first), with the
        /// receipt's amounts as process data, and returns the finished transaction as German signature items.
        /// </summary>
        private async Task<SignaturItem[]> SignThroughScuAsync(ReceiptRequest request)
        {
            const string processType = "Kassenbeleg-V1";
            const string timeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
            var clientId = _id.ToString();
            if (!_scuClientRegistered)
            {
                await _scu.RegisterClientIdAsync(new RegisterClientIdRequest { ClientId = clientId });
                _scuClientRegistered = true;
            }
            var processData = string.Format(CultureInfo.InvariantCulture, "Beleg^{0:0.00}^{1:0.00}", (request.cbChargeItems ?? new ChargeItem[0]).Sum(c => c.Amount), (request.cbPayItems ?? new PayItem[0]).Sum(p => p.Amount));
            var start = await _scu.StartTransactionAsync(new StartTransactionRequest { ClientId = clientId, ProcessType = processType, ProcessDataBase64 = "" });
            var finish = await _scu.FinishTransactionAsync(new FinishTransactionRequest
            {
                TransactionNumber = start.TransactionNumber,
                ClientId = clientId,
                ProcessType = processType,
                ProcessDataBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(processData))
            });
            return new[]
            {
                new SignaturItem { ftSignatureType = 0x4445000000000010, Data = finish.TransactionNumber.ToString() },
                new SignaturItem { ftSignatureType = 0x4445000000000011, Data = finish.SignatureData.SignatureCounter.ToString() },
                new SignaturItem { ftSignatureType = 0x4445000000000012, Data = finish.StartTime.ToUniversalTime().ToString(timeFormat, CultureInfo.InvariantCulture) },
                new SignaturItem { ftSignatureType = 0x4445000000000013, Data = finish.TimeStamp.ToUniversalTime().ToString(timeFormat, CultureInfo.InvariantCulture) },
                new SignaturItem { ftSignatureType = 0x4445000000000014, Data = finish.ProcessType },
                new SignaturItem { ftSignatureType = 0x4445000000000015, Data = Encoding.UTF8.GetString(Convert.FromBase64String(finish.ProcessDataBase64)) },
                new SignaturItem { ftSignatureType = 0x4445000000000016, Data = finish.SignatureData.SignatureBase64 },
                new SignaturItem { ftSignatureType = 0x444500000000001B, Data = finish.SignatureData.SignatureAlgorithm },
                new SignaturItem { ftSignatureType = 0x444500000000001E, Data = finish.SignatureData.PublicKeyBase64 }
            };
        }

        /// <summary>The signed receipts as a JSON array, whatever the journal type; from and to are receipt moments in ticks, to 0 meaning no end.</summary>
        public Stream Journal(long ftJournalType, long from, long to)
        {
            lock (_journal)
            {
                var receipts = _journal.Where(r => r.ftReceiptMoment.Ticks >= from && (to == 0 || r.ftReceiptMoment.Ticks <= to)).ToArray();
                return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(ToJson(receipts)));
            }
        }

        private static string ToJson<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
