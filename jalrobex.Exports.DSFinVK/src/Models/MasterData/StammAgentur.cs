/*
 * Describes one CSV row per agency: an AGENTUR_ID number in column 3, then text columns 4 to 10
 * whose MaxLength values match the corresponding columns of StammAbschluss.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.MasterData
{
    public class StammAgentur : DSFinVKEntity
    {
        /// <summary>
        /// AGENTUR_ID is a non-nullable long, so an unset value is written as 0. Bonpos carries a
        /// column with the same name and type.
        /// </summary>
        [Index(3)]
        public long AGENTUR_ID { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string AGENTUR_NAME { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string AGENTUR_STRASSE { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(10)]
        public string AGENTUR_PLZ { get; set; }

        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(62)]
        public string AGENTUR_ORT { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(3)]
        public string AGENTUR_LAND { get; set; }

        [Index(9), TypeConverter(typeof(StringLengthConverter)), MaxLength(20)]
        public string AGENTUR_STNR { get; set; }

        [Index(10), TypeConverter(typeof(StringLengthConverter)), MaxLength(15)]
        public string AGENTUR_USTID { get; set; }
    }
}
