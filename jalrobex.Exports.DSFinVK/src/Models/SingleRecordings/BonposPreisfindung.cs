/*
 * Describes one CSV row attached to a receipt line through BON_ID and POS_ZEILE, with a TYP text
 * of up to 20 characters and three amounts.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class BonposPreisfindung : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string BON_ID { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string POS_ZEILE { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(20)]
        public string TYP { get; set; }

        /// <summary>
        /// The three amounts use a literal Precision of 5, not a Precisions constant, and are not
        /// checked against each other here.
        /// </summary>
        [Index(6), Precision(5)]
        public decimal PF_BRUTTO { get; set; }

        [Index(7), Precision(5)]
        public decimal PF_NETTO { get; set; }

        [Index(8), Precision(5)]
        public decimal PF_UST { get; set; }
    }
}
