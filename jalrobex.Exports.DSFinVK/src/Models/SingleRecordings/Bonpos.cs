/*
 * Describes one CSV row per receipt line, keyed by BON_ID and POS_ZEILE, which are also the first
 * two columns of BonposPreisfindung, BonposUst and BonposZusatzinfo. Text columns use
 * StringLengthConverter with a MaxLength. Numeric columns take their Precision from the Precisions
 * constants, except FAKTOR, which uses a literal 3.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class Bonpos : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string BON_ID { get; set; }

        /// <summary>
        /// POS_ZEILE is text of up to 50 characters, not a number, so line identifiers are written
        /// exactly as given.
        /// </summary>
        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string POS_ZEILE { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string GUTSCHEIN_NR { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(255)]
        public string ARTIKELTEXT { get; set; }

        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string POS_TERMINAL_ID { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(30)]
        public string GV_TYP { get; set; }

        [Index(9), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string GV_NAME { get; set; }

        /// <summary>
        /// INHAUS and P_STORNO are plain bools and AGENTUR_ID is a plain long, so each is always
        /// written, as false or 0 when unset.
        /// </summary>
        [Index(10)]
        public bool INHAUS { get; set; }

        [Index(11)]
        public bool P_STORNO { get; set; }

        [Index(12)]
        public long AGENTUR_ID { get; set; }

        [Index(13), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string ART_NR { get; set; }

        [Index(14), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string GTIN { get; set; }

        [Index(15), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string WARENGR_ID { get; set; }

        [Index(16), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string WARENGR { get; set; }

        [Index(17), Precision(Precisions.Quantity)]
        public decimal MENGE { get; set; }

        /// <summary>
        /// FAKTOR is the only nullable number here. When it is null its column stays empty, whereas
        /// MENGE and STK_BR always write a value.
        /// </summary>
        [Index(18), Precision(3)]
        public decimal? FAKTOR { get; set; }

        [Index(19), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string EINHEIT { get; set; }

        /// <summary>
        /// STK_BR uses the same Precisions.PricePerUnit as the ZI_BASISPREIS columns of
        /// BonposZusatzinfo.
        /// </summary>
        [Index(20), Precision(Precisions.PricePerUnit)]
        public decimal STK_BR { get; set; }
    }
}
