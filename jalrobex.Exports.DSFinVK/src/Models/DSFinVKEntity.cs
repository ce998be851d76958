using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using System;
using CsvHelper.Configuration.Attributes;

namespace jalrobex.Exports.DSFinVK.Models
{
    public abstract class DSFinVKEntity
    {
        /// <summary>
        /// Die eindeutige ID der Kasse, auf der die Z-Abschlüsse durchgeführt wurden.
        /// </summary>
        [MaxLength(50)]
        [Index(0)]
        [TypeConverter(typeof(StringLengthConverter))]
        public string Z_KASSE_ID { get; set; }
        /// <summary>
        /// Datum und Zeitpunkt der Erstellung des Z-Bons.
        /// </summary>
        [Index(1)]        
        public DateTime Z_ERSTELLUNG { get; set; }
        /// <summary>
        /// Die Nr. des Z-Abschlusses.
        /// </summary>
        [Index(2)]
        public long Z_NR { get; set; }
    }
}
