/*
 * Master-data row model for a TSE, written by CsvHelper in columns 3 through 13. Every string
 * column pairs StringLengthConverter with its own MaxLength.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.MasterData
{
    public class StammTSE : DSFinVKEntity
    {
        /// <summary>
        /// TSE_ID is the only numeric column and carries no length limit.
        /// </summary>
        [Index(3)]
        public int TSE_ID { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(68)]
        public string TSE_SERIAL { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(21)]
        public string TSE_SIG_ALGO { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(31)]
        public string TSE_ZEITFORMAT { get; set; }

        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(5)]
        public string TSE_PD_ENCODING { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(512)]
        public string TSE_PUBLIC_KEY { get; set; }

        [Index(9), TypeConverter(typeof(StringLengthConverter)), MaxLength(1000)]
        public string TSE_ZERTIFIKAT_I { get; set; }

        [Index(10), TypeConverter(typeof(StringLengthConverter)), MaxLength(1000)]
        public string TSE_ZERTIFIKAT_II { get; set; }

        [Index(11), TypeConverter(typeof(StringLengthConverter)), MaxLength(1000)]
        public string TSE_ZERTIFIKAT_III { get; set; }

        [Index(12), TypeConverter(typeof(StringLengthConverter)), MaxLength(1000)]
        public string TSE_ZERTIFIKAT_IV { get; set; }

        [Index(13), TypeConverter(typeof(StringLengthConverter)), MaxLength(1000)]
        public string TSE_ZERTIFIKAT_V { get; set; }
        public StammTSE()
        {

        }
    }
}
