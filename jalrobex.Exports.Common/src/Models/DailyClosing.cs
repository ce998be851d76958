using System;

namespace jalrobex.Exports.Common.Models
{
    /// <summary>
    /// The Z number given to a daily closing receipt.
    /// </summary>
    public class DailyClosing
    {
        public Guid ftQueueItemId { get; set; }
        public long ZNumber { get; set; }
        public DateTime DailyClosingMoment { get; set; }
    }
}
