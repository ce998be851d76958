/*
 * CSV row linking a receipt ID to an allocation group, written to allocation_groups.csv by the
 * formatter; its columns 3 and 4 follow the Z columns 0 to 2 from the base entity.
 */
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using System;

namespace jalrobex.Exports.DSFinVK.Models.SingleRecordings
{
    public class BonkopfAbrKreis : DSFinVKEntity
    {
        /// <summary>
        /// Primärschlüssel, der den Kassenbeleg eindeutig identifiziert.
        /// </summary>
        [MaxLength(40)]
        [Index(3)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string BON_ID { get; set; }
        /// <summary>
        /// Abrechnungsgruppe des Bon
        /// </summary>
        [MaxLength(50)]
        [Index(4)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string ABRECHNUNGSKREIS { get; set; }
    }
}
