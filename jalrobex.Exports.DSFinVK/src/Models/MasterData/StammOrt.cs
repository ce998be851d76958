/*
 * Master-data row model for a location, mapped by CsvHelper to columns 3 through 8. Each column is
 * a string whose MaxLength is applied through StringLengthConverter.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.MasterData
{
    public class StammOrt : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string LOC_NAME { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string LOC_STRASSE { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(10)]
        public string LOC_PLZ { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(62)]
        public string LOC_ORT { get; set; }

        /// <summary>
        /// LOC_LAND allows three characters, the same width as the codes that
        /// Conversion.From2DigitsTo3DigitsCountryCode produces for KUNDE_LAND in BonkopfFactory.
        /// </summary>
        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(3)]
        public string LOC_LAND { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(15)]
        public string LOC_USTID { get; set; }

        public StammOrt() { }
    }
}
