/*
 * Row model with two CSV columns at indexes 3 and 4: a currency code limited to three characters,
 * and an amount written with the two-digit aggregated precision.
 */
using System;
using CsvHelper.Configuration.Attributes;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Csv.Attributes;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Models.CashpointClosing
{
    public class ZWaehrung : DSFinVKEntity
    {

        [Index(3), TypeConverter(typeof(StringLengthConverter)), MaxLength(3)]
        public string ZAHLART_WAEH { get; set; }

        [Index(4), Precision(Precisions.AggregatedCurrencyAmount2Digits)]
        public decimal ZAHLART_BETRAG_WAEH { get; set; }

        public ZWaehrung() { }
    }
}
