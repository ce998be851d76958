/*
 * Describes one CSV row for a closing. CsvHelper's Index attributes fix each property's column
 * position from 3 upward. Every text column names StringLengthConverter with a MaxLength, and the
 * two decimal sums take a Precision from the Precisions constants. Positions below 3 are not
 * declared in this class.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.MasterData
{
    public class StammAbschluss : DSFinVKEntity
    {
        /// <summary>
        /// Z_BUCHUNGSTAG is kept as text with a 10-character limit, not as a DateTime, so the
        /// written form is exactly the string the caller supplies.
        /// </summary>
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(10)]
        public string Z_BUCHUNGSTAG { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(10)]
        public string TAXONOMIE_VERSION { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string Z_START_ID { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string Z_ENDE_ID { get; set; }

        /// <summary>
        /// The NAME, STRASSE, PLZ, ORT, LAND, STNR and USTID limits (60, 60, 10, 62, 3, 20, 15) are
        /// the same as those on the matching AGENTUR_ columns of StammAgentur.
        /// </summary>
        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string NAME { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string STRASSE { get; set; }

        [Index(9), TypeConverter(typeof(StringLengthConverter)), MaxLength(10)]
        public string PLZ { get; set; }

        [Index(10), TypeConverter(typeof(StringLengthConverter)), MaxLength(62)]
        public string ORT { get; set; }

        [Index(11), TypeConverter(typeof(StringLengthConverter)), MaxLength(3)]
        public string LAND { get; set; }

        [Index(12), TypeConverter(typeof(StringLengthConverter)), MaxLength(20)]
        public string STNR { get; set; }

        [Index(13), TypeConverter(typeof(StringLengthConverter)), MaxLength(15)]
        public string USTID { get; set; }

        /// <summary>
        /// Both payment sums use the same precision constant, so changing it in Precisions changes
        /// both columns.
        /// </summary>
        [Index(14), Precision(Precisions.AggregatedCurrencyAmount2Digits)]
        public decimal Z_SE_ZAHLUNGEN { get; set; }

        [Index(15), Precision(Precisions.AggregatedCurrencyAmount2Digits)]
        public decimal Z_SE_BARZAHLUNGEN { get; set; }
    }
}
