/*
 * Describes one CSV row per tax key of a receipt line, matched to Bonpos through BON_ID and
 * POS_ZEILE, with three amounts at a literal Precision of 5.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class BonposUst : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string BON_ID { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string POS_ZEILE { get; set; }

        /// <summary>
        /// UST_SCHLUESSEL is a non-nullable int, so an unset key is written as 0.
        /// </summary>
        [Index(5)]
        public int UST_SCHLUESSEL { get; set; }

        [Index(6), Precision(5)]
        public decimal POS_BRUTTO { get; set; }

        [Index(7), Precision(5)]
        public decimal POS_NETTO { get; set; }

        [Index(8), Precision(5)]
        public decimal POS_UST { get; set; }
    }
}
