/*
 * Master-data row model for a tax key, with its rate and description at CSV columns 3 to 5.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.MasterData
{
    public class StammUst : DSFinVKEntity
    {
        [Index(3)]
        public int UST_SCHLUESSEL { get; set; }

        /// <summary>
        /// The rate uses the VatRate precision rather than a currency precision.
        /// </summary>
        [Index(4), Precision(Precisions.VatRate)]
        public decimal UST_SATZ { get; set; }

        [Index(5), TypeConverter(typeof(StringLengthConverter)), MaxLength(55)]
        public string UST_BESCHR { get; set; }

        public StammUst()
        {

        }
    }
}
