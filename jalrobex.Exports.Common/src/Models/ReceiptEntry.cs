using jalrobex.ifPOS.v1;
using jalrobex.storage.V0;

namespace jalrobex.Exports.Common.Models
{
    /// <summary>
    /// One receipt journal entry with its queue item and the request and response read from it.
    /// </summary>
    public class ReceiptEntry
    {
        public ftQueueItem QueueItem { get; set; }
        public ftReceiptJournal ReceiptJournal { get; set; }
        public ReceiptRequest ReceiptRequest { get; set; }
        public ReceiptResponse ReceiptResponse { get; set; }
    }
}
