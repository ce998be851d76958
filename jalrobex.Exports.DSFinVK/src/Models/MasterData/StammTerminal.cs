/*
 * Master-data row model for a terminal, mapped to CSV columns 3 through 8. All columns are strings
 * with MaxLength limits applied through StringLengthConverter.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;

namespace jalrobex.Exports.DSFinVK.Models.MasterData
{
    public class StammTerminal : DSFinVKEntity
    {    
        /// <summary>
        /// BonkopfFactory uses the same column name, TERMINAL_ID, and always sets it to null on
        /// receipt headers.
        /// </summary>
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string TERMINAL_ID { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string TERMINAL_BRAND { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string TERMINAL_MODELL { get; set; }

        /// <summary>
        /// The serial number allows 70 characters, wider than the 50 used by the other columns.
        /// </summary>
        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(70)]
        public string TERMINAL_SERIENNR { get; set; }

        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string TERMINAL_SW_BRAND { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string TERMINAL_SW_VERSION { get; set; }

        public StammTerminal() { }
    }
}
