/*
 * Describes one CSV row for the register itself: text columns 3 to 9 for device and software
 * identity, a base currency code and a one-character flag, each with StringLengthConverter and a
 * MaxLength.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.MasterData
{
    public class StammKasse : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string KASSE_BRAND { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string KASSE_MODELL { get; set; }

        /// <summary>
        /// KASSE_SERIENNR allows 70 characters, more than the 50 of the other identity columns.
        /// </summary>
        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(70)]
        public string KASSE_SERIENNR { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string KASSE_SW_BRAND { get; set; }

        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string KASSE_SW_VERSION { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(3)]
        public string KASSE_BASISWAEH_CODE { get; set; }

        /// <summary>
        /// KEINE_UST_ZUORDNUNG is a string of length 1 rather than a bool, so the caller chooses
        /// the exact character written.
        /// </summary>
        [Index(9), TypeConverter(typeof(StringLengthConverter)), MaxLength(1)]
        public string KEINE_UST_ZUORDNUNG { get; set; }
    }
}
