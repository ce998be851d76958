using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using System;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class BonkopfZahlart : DSFinVKEntity
    {
        /// <summary>
        /// Primärschlüssel, der den Kassenbeleg eindeutig identifiziert.
        /// </summary>
        [MaxLength(40)]
        [Index(3)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BON_ID { get; set; }
        /// <summary>
        /// Die Zahlart/Bezahlart.
        /// </summary>
        [MaxLength(25)]
        [Index(4)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string ZAHLART_TYP { get; set; }
        /// <summary>
        /// Der Name der Zahlart.
        /// </summary>
        [MaxLength(60)]
        [Index(5)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string ZAHLART_NAME { get; set; }
        /// <summary>
        /// Der Währungscode der Zahlung.
        /// </summary>
        [MaxLength(3)]
        [Index(6)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string ZAHLWAEH_CODE { get; set; }          
        /// <summary>
        /// Summerbetrag by Zahlart. 
        /// </summary>
        [Index(7)]
        [Precision(Precisions.CurrencyAmount)]
        public decimal? ZAHLWAEH_BETRAG { get; set; }
        /// <summary>
        /// Summerbetrag by Zahlart, konvertiert nach Basiswährung.
        /// </summary>
        [Index(8)]
        [Precision(Precisions.CurrencyAmount)]
        public decimal? BASISWAEH_BETRAG { get; set; }
    }
}
