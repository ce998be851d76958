// Stand-in for the maker's jalrobex.storage.V0 receipt journal entry (no registry serves it): the members this project calls.
using System;

namespace jalrobex.storage.V0
{
    public class ftReceiptJournal
    {
        public Guid ftQueueItemId { get; set; }
        public DateTime ftReceiptMoment { get; set; }
        /// <summary>Position of the entry in the journal (ticks when it was written).</summary>
        public long TimeStamp { get; set; }
    }
}
