/*
 * Row model for per-type totals in a closing. CsvHelper Index attributes fix the column order from
 * 3 to 9, string columns get length limits through StringLengthConverter and MaxLength, and the
 * three amounts use the aggregated currency precision.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.CashpointClosing
{
    public class ZGVTyp : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(30)]
        public string GV_TYP { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string GV_NAME { get; set; }

        [Index(5)]
        public long AGENTUR_ID { get; set; }

        [Index(6)]
        public int UST_SCHLUESSEL { get; set; }

        /// <summary>
        /// Gross, net and tax totals share one Precision constant, so changing it changes all three
        /// columns.
        /// </summary>
        [Index(7), Precision(Precisions.AggregatedCurrencyAmount)]
        public decimal Z_UMS_BRUTTO { get; set; }

        [Index(8), Precision(Precisions.AggregatedCurrencyAmount)]
        public decimal Z_UMS_NETTO { get; set; }

        [Index(9), Precision(Precisions.AggregatedCurrencyAmount)]
        public decimal Z_UST { get; set; }

        public ZGVTyp() { }
    }
}
