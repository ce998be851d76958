/*
 * CSV row carrying a receipt's gross, net and VAT amounts for one VAT key, written to
 * transactions_vat.csv; the factory returns a collection per receipt, so one receipt can yield
 * several rows.
 */
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using System;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    /// <summary>
    /// Column order comes from Index, not attribute order, so columns 3 to 7 follow the base
    /// class's Z columns 0 to 2.
    /// </summary>
    public class BonkopfUst : DSFinVKEntity
    {
        /// <summary>
        /// Primärschlüssel, der den Kassenbeleg eindeutig identifiziert.
        /// </summary>
        [MaxLength(40)]
        [Index(3)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BON_ID { get; set; }
        /// <summary>
        /// USt-Schlüssel
        /// </summary>
        [Index(4)]
        public int UST_SCHLUESSEL { get; set; }
        /// <summary>
        /// Brutto-Wert
        /// </summary>
        [Index(5)]
        [Precision(Precisions.CurrencyAmount)]
        public decimal BON_BRUTTO { get; set; }
        /// <summary>
        /// Netto-Wert
        /// </summary>
        [Precision(Precisions.CurrencyAmount)]
        [Index(6)]
        public decimal BON_NETTO { get; set; }
        /// <summary>
        /// Umsatzsteuer-Wert
        /// </summary>
        [Precision(Precisions.CurrencyAmount)]
        [Index(7)]
        public decimal BON_UST { get; set; }
    }
}
