/*
 * Describes one CSV row keyed by BON_ID and POS_ZEILE that points at another record through the
 * REF_ columns: type, name, date, register, closing number and receipt ID.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class BonReferenz : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string BON_ID { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string POS_ZEILE { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(20)]
        public string REF_TYP { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string REF_NAME { get; set; }

        /// <summary>
        /// REF_DATUM and REF_Z_NR are nullable. A reference without a date or closing number leaves
        /// those columns empty instead of writing a default value.
        /// </summary>
        [Index(7)]
        public DateTime? REF_DATUM { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string REF_Z_KASSE_ID { get; set; }

        [Index(9)]
        public long? REF_Z_NR { get; set; }

        [Index(10), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string REF_BON_ID { get; set; }
    }
}
