/*
 * Describes one CSV row of extra detail for a receipt line, joined to Bonpos through BON_ID and
 * POS_ZEILE. Its article number, GTIN, goods-group, quantity, factor and unit columns repeat the
 * Bonpos columns with a ZI_ prefix and the same MaxLength and Precision settings. It adds a name,
 * a tax key and three base prices.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class BonposZusatzinfo : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string BON_ID { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string POS_ZEILE { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string ZI_ART_NR { get; set; }

        [Index(6), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string ZI_GTIN { get; set; }

        /// <summary>
        /// ZI_NAME allows 60 characters, far fewer than the 255 of ARTIKELTEXT in Bonpos.
        /// </summary>
        [Index(7), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string ZI_NAME { get; set; }

        [Index(8), TypeConverter(typeof(StringLengthConverter)), MaxLength(40)]
        public string ZI_WARENGR_ID { get; set; }

        [Index(9), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string ZI_WARENGR { get; set; }

        [Index(10), Precision(Precisions.Quantity)]
        public decimal ZI_MENGE { get; set; }

        /// <summary>
        /// ZI_FAKTOR is nullable like FAKTOR, so its column is left empty when null.
        /// </summary>
        [Index(11), Precision(3)]
        public decimal? ZI_FAKTOR { get; set; }

        [Index(12), TypeConverter(typeof(StringLengthConverter)), MaxLength(50)]
        public string ZI_EINHEIT { get; set; }

        /// <summary>
        /// ZI_UST_SCHLUESSEL is an int like UST_SCHLUESSEL in BonposUst, so an unset key is written
        /// as 0.
        /// </summary>
        [Index(13)]
        public int ZI_UST_SCHLUESSEL { get; set; }

        [Index(14), Precision(Precisions.PricePerUnit)]
        public decimal ZI_BASISPREIS_BRUTTO { get; set; }

        [Index(15), Precision(Precisions.PricePerUnit)]
        public decimal ZI_BASISPREIS_NETTO { get; set; }

        [Index(16), Precision(Precisions.PricePerUnit)]
        public decimal ZI_BASISPREIS_UST { get; set; }
    }
}
