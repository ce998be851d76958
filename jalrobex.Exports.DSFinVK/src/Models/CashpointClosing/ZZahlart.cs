/*
 * Row model with three CSV columns at indexes 3 to 5: a payment type limited to 25 characters, a
 * name limited to 60, and an amount using the two-digit aggregated currency precision.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.CashpointClosing
{
    public class ZZahlart : DSFinVKEntity
    {
        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(25)]
        public string ZAHLART_TYP { get; set; }

        [Index(4), TypeConverter(typeof(StringLengthConverter)), MaxLength(60)]
        public string ZAHLART_NAME { get; set; }

        [Index(5), Precision(Precisions.AggregatedCurrencyAmount2Digits)]
        public decimal Z_ZAHLART_BETRAG { get; set; }

        public ZZahlart() { }
    }
}
