/*
 * Z-number and closing moment passed to each per-receipt row factory.
 */
using System;

namespace jalrobex.Exports.DSFinVK.Models
{
    public class DailyClosingParameters
    {
        public long ZNumber { get; set; }
        public DateTime DailyClosingMoment { get; set; }
    }
}
