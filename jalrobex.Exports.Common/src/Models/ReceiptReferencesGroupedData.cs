using System;

namespace jalrobex.Exports.Common.Models
{
    /// <summary>
    /// A receipt (target) that references another receipt (source), with the daily closings both
    /// belong to. SourceQueueItemId is null when the source is not a receipt of this queue.
    /// </summary>
    public class ReceiptReferencesGroupedData
    {
        public Guid TargetQueueItemId { get; set; }
        public string TargetReceiptIdentification { get; set; }
        public string TargetReceiptCaseData { get; set; }
        public long? TargetZNumber { get; set; }
        public DateTime? TargetZMoment { get; set; }
        public Guid? SourceQueueItemId { get; set; }
        public string SourceReceiptIdentification { get; set; }
        public long? SourceZNumber { get; set; }
        public DateTime? SourceZMoment { get; set; }
    }
}
