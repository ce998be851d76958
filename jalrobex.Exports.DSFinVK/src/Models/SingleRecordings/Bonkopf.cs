using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using System;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class Bonkopf : DSFinVKEntity
    {
        /// <summary>
        /// Primärschlüssel, der den Kassenbeleg eindeutig identifiziert.
        /// </summary>
        [MaxLength(40)]
        [Index(3)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BON_ID { get; set; }
        /// <summary>
        /// Laufende Kassenbelegnummer, fortlaufend pro Terminal.
        /// </summary>
        [Index(4)]
        public long BON_NR { get; set; }
        /// <summary>
        /// Typ des Kassenbeleges.
        /// </summary>
        [MaxLength(30)]
        [Index(5)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BON_TYP { get; set; }
        /// <summary>
        /// Individuell vergebener Name je BON_TYP.
        /// </summary>
        [MaxLength(60)]
        [Index(6)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BON_NAME { get; set; }
        /// <summary>
        /// Eindeutige Identifizierung des Terminals oder POS-Systems.
        /// </summary>
        [MaxLength(50)]
        [Index(7)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string TERMINAL_ID { get; set; }
        /// <summary>
        /// Kennzeichen ob es sich um einen Stornobeleg handelt.
        /// </summary>
        [Index(8)]        
        public bool BON_STORNO { get; set; }
        /// <summary>
        /// Datum und Uhrzeit der Belegerstellung.
        /// </summary>
        [Index(9)]        
        public DateTime BON_START { get; set; }
        /// <summary>
        /// Datum und Uhrzeit des endgültigen Bonabschlusses.
        /// </summary>
        [Index(10)]        
        public DateTime BON_ENDE { get; set; }
        /// <summary>
        /// Die Identifikation des Bedieners an der Kasse.
        /// </summary>
        [MaxLength(50)]
        [Index(11)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BEDIENER_ID { get; set; }
        /// <summary>
        /// Der Name des Bedieners an der Kasse.
        /// </summary>
        [MaxLength(50)]
        [Index(12)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BEDIENER_NAME { get; set; }
        /// <summary>
        /// Summe des Bons inklusive Umsatzsteuer.
        /// </summary>
        [Index(13)]
        [Precision(Precisions.CurrencyAmount)]
        public decimal UMS_BRUTTO { get; set; }
        /// <summary>
        /// Name des Kunden der den Bon bezahlt hat.
        /// </summary>
        [MaxLength(50)]
        [Index(14)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_NAME { get; set; }
        /// <summary>
        /// Identifikation des Kunden der den Bon bezahlt hat.
        /// </summary>
        [MaxLength(50)]
        [Index(15)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_ID { get; set; }
        /// <summary>
        /// Kundentyp des Kunden der den Bon bezahlt hat.
        /// </summary>
        [MaxLength(50)]
        [Index(16)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_TYP { get; set; }
        /// <summary>
        /// Straße des Standort des Kunden.
        /// </summary>
        [MaxLength(60)]
        [Index(17)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_STRASSE { get; set; }
        /// <summary>
        /// Die Postleitzahl des Standorts des Kunden.
        /// </summary>
        [MaxLength(10)]
        [Index(18)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_PLZ { get; set; }
        /// <summary>
        /// Ort des Standortes des Kunden.
        /// </summary>
        [MaxLength(62)]
        [Index(19)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_ORT { get; set; }
        /// <summary>
        /// Das Land indem der Standort des Kunden liegt.
        /// </summary>
        [MaxLength(3)]
        [Index(20)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_LAND { get; set; }
        /// <summary>
        /// Die Umsatzsteueridentifikationsnummer des Kunden.
        /// </summary>
        [MaxLength(15)]
        [Index(21)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string KUNDE_USTID { get; set; }
        /// <summary>
        /// Freitext mit zusätzlichen (BonType-bezogenen) Informationen
        /// </summary>
        [MaxLength(255)]
        [Index(22)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BON_NOTIZ { get; set; }
    }
}
