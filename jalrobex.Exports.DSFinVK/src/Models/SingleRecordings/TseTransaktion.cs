/*
 * Describes one CSV row per transaction of a receipt, keyed by BON_ID, with numeric TSE_ID,
 * TSE_TANR and TSE_TA_SIGZ, start and end times, an operation type, a signature text of up to 512
 * characters and free process data.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class TseTransaktion : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string BON_ID { get; set; }

        [Index(4)]
        public int TSE_ID { get; set; }

        [Index(5)]
        public long TSE_TANR { get; set; }

        /// <summary>
        /// Both times are non-nullable DateTime, so neither column can be left empty.
        /// </summary>
        [Index(6)]
        public DateTime TSE_TA_START { get; set; }

        [Index(7)]
        public DateTime TSE_TA_ENDE { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(30)]
        public string TSE_TA_VORGANGSART { get; set; }

        [Index(9)]
        public long TSE_TA_SIGZ { get; set; }

        [Index(10), TypeConverter(typeof(StringLengthConverter)), MaxLength(512)]
        public string TSE_TA_SIG { get; set; }

        /// <summary>
        /// TSE_VORGANGSDATEN is the only text column in these row models without
        /// StringLengthConverter or MaxLength.
        /// </summary>
        [Index(11)]
        public string TSE_VORGANGSDATEN { get; set; }
    }
}
