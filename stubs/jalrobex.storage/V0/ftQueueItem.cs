// Stand-in for the maker's jalrobex.storage.V0 queue item (no registry serves it): the members this project calls.
using System;

namespace jalrobex.storage.V0
{
    public class ftQueueItem
    {
        public Guid ftQueueItemId { get; set; }
        public DateTime cbReceiptMoment { get; set; }
        public string cbReceiptReference { get; set; }
        /// <summary>The receipt request as JSON.</summary>
        public string request { get; set; }
        /// <summary>The receipt response as JSON.</summary>
        public string response { get; set; }
    }
}
