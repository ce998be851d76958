// Stand-in for a jalrobex middleware queue: echoes, numbers each receipt per queue, reports it through OnMessage and keeps it as its journal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using jalrobex.ifPOS.v1;

namespace jalrobex.Middleware.Queue.InMemory
{
    public class Queue : IPOS, ifPOS.v0.IPOS
    {
        private readonly Guid _id;
        private readonly Action<string> _onMessage;
        private readonly List<ReceiptResponse> _journal = new List<ReceiptResponse>();

        public Queue(Guid id, Dictionary<string, object> configuration)
        {
            _id = id;
            _onMessage = configuration != null && configuration.TryGetValue("OnMessage", out var onMessage) ? onMessage as Action<string> : null;
        }

        public Task<EchoResponse> EchoAsync(EchoRequest message) => Task.FromResult(new EchoResponse { Message = message.Message });

        public string Echo(string message) => message;

        public Task<ReceiptResponse> SignAsync(ReceiptRequest request)
        {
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
                    ftSignatures = new SignaturItem[0]
                };
                _journal.Add(response);
            }
            _onMessage?.Invoke(ToJson(response));
            return Task.FromResult(response);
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
