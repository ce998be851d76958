/*
 * Maps a ftChargeItemCase code, an optionally sent VAT rate and a moment to a VAT key, and from
 * that key to a percentage rate. GetVATKey first derives a base key from the lowest 16 bits of the
 * case. It then refines General and Reduced keys into historic variants when the sent rate and the
 * moment fall into the reduced-rate windows held in the static fields. An undetectable case that
 * comes with a sent rate becomes a synthetic key. GetVATRate returns any nonzero sent rate
 * directly and only otherwise consults the key table, and unsupported case codes are logged as
 * warnings and treated as not detectable.
 */
using jalrobex.Exports.Common.Extensions;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging;
using System;
using static jalrobex.Exports.DSFinVK.Constants.DSFinVKConstants;

namespace jalrobex.Exports.DSFinVK.Extensions
{
    public static class ChargeItemCaseExtensions
    {
        /// <summary>
        /// Window bounds: a sent 7% in the General branch is checked against
        /// _extendedReducedTimeframeEnd, while every other window check uses _reducedTimeframeEnd.
        /// </summary>
        private readonly static DateTime _reducedTimeframeBegin = new DateTime(2020, 07, 01);
        private readonly static DateTime _reducedTimeframeEnd = new DateTime(2021, 01, 01);
        private readonly static DateTime _extendedReducedTimeframeEnd = new DateTime(2021, 07, 01);

        /// <summary>
        /// Keys other than General, Reduced and NotDetectable, such as NotTaxable or a key taken
        /// from the case's low bits, are returned unchanged.
        /// </summary>
        public static int GetVATKey(this long chargeItemCase, ILogger logger, decimal sentVatRate, DateTime moment)
        {
            var vatKey = GetBaseVatKey(logger, chargeItemCase);
            switch (vatKey)
            {
                case VatKeys.General:
                    return ComputeGeneralVatKey(sentVatRate, moment);
                case VatKeys.Reduced:
                    return ComputeReducedVatKey(sentVatRate, moment);
                case VatKeys.NotDetectable:
                    return ComputeUnknownVatKey(sentVatRate);
                default:
                    return vatKey;
            }
        }

        public static decimal GetVATRate(this long chargeItemCase, ILogger logger, decimal sentVatRate, DateTime moment)
        {
            // A nonzero sent rate is used as-is, so the table below is only reached with a rate of
            // zero; with zero, the helpers return General, Reduced or NotDetectable rather than a
            // historic or synthetic key.
            if (sentVatRate != 0.0m)
            {
                return sentVatRate;
            }

            // A key without an arm here throws a plain Exception.
            return GetVATKey(chargeItemCase, logger, sentVatRate, moment) switch
            {
                VatKeys.General => 19.00m,
                VatKeys.Reduced => 7.00m,
                VatKeys.AverageRate => 10.70m,
                VatKeys.AverageRateReduced => 5.50m,
                VatKeys.NotTaxable or VatKeys.Excempt or VatKeys.NotDetectable => 0.0m,
                VatKeys.GeneralHistoric => 19.00m,
                VatKeys.ReducedHistoric => 7.00m,
                VatKeys.GeneralHistoricCovid => 16.00m,
                VatKeys.ReducedHistoricCovid => 5.00m,
                _ => throw new Exception("VAT key not supported.")
            };
        }

        private static int GetBaseVatKey(ILogger logger, long chargeItemCase)
        {
            var baseCase = chargeItemCase & 0x0000FFFF; // just process the lowest 2 bytes
            // A listed code yields its low three bits as the key, e.g. 0x13 & 0x7 = 3 and 0x1F &
            // 0x7 = 7. High bits are ignored, so 0x4445000000000013 behaves like 0x13. Codes
            // outside the lists, such as 0x18 or 0x98, take the warning path, while 0x00 is
            // NotDetectable without a warning.
            return baseCase switch
            {
                0x00 => VatKeys.NotDetectable,
                0x49 or 0x59 or 0x60 or 0x68 or (>= 0x90 and <= 0x97) or 0xA1 or 0xA2 => VatKeys.NotTaxable,
                (>= 0x01 and <= 0x07) or (>= 0x11 and <= 0x17) or (>= 0x19 and <= 0x1F) or (>= 0x21 and <= 0x27)
                    or (>= 0x29 and <= 0x2F) or (>= 0x31 and <= 0x37) or (>= 0x39 and <= 0x3F) or (>= 0x41 and <= 0x47)
                    or (>= 0x51 and <= 0x57) or (>= 0x61 and <= 0x67) or (>= 0x69 and <= 0x6F) or (>= 0x71 and <= 0x77)
                    or (>= 0x79 and <= 0x7F) or (>= 0x81 and <= 0x87) or (>= 0x89 and <= 0x8F) => (int)(baseCase & 0x7),
                _ => GetVatNotDetectable(logger, chargeItemCase)
            };
        }
        
        private static int ComputeGeneralVatKey(decimal sentVatRate, DateTime moment)
        {
            // Example: with a sent 16 and a moment on or after _reducedTimeframeEnd the result is
            // GeneralHistoricCovid, and the same rate at an earlier moment falls to General. A
            // sent 19 within the Between window gives GeneralHistoric.
            return sentVatRate switch
            {
                0.0m => VatKeys.General,
                16.00m when moment >= _reducedTimeframeEnd => VatKeys.GeneralHistoricCovid,
                7.00m when moment >= _extendedReducedTimeframeEnd => VatKeys.GeneralHistoricCovid,
                19.00m when moment.Between(_reducedTimeframeBegin, _reducedTimeframeEnd) => VatKeys.GeneralHistoric,
                _ => VatKeys.General
            };
        }

        private static int ComputeReducedVatKey(decimal? sentVatRate, DateTime moment)
        {
            // Same pattern with 5 and 7: a sent 5 on or after _reducedTimeframeEnd gives
            // ReducedHistoricCovid, a sent 7 within the window gives ReducedHistoric, and anything
            // else gives Reduced.
            return sentVatRate switch
            {
                0.0m => VatKeys.Reduced,
                5.00m when moment >= _reducedTimeframeEnd => VatKeys.ReducedHistoricCovid,
                7.00m when moment.Between(_reducedTimeframeBegin, _reducedTimeframeEnd) => VatKeys.ReducedHistoric,
                _ => VatKeys.Reduced
            };
        }

        private static int ComputeUnknownVatKey(decimal sentVatRate)
        {
            // A sent rate is encoded as rate * 100 + 1000, e.g. 12.5 gives 2250. Convert.ToInt32
            // rounds midpoints to even, so 12.345 gives 2234.5, which becomes 2234.
            return sentVatRate == 0.0m ? VatKeys.NotDetectable : Convert.ToInt32(sentVatRate * 100 + 1000);
        }

        private static int GetVatNotDetectable(ILogger logger, long chargeItemCase)
        {
            // Only logs the full case code in hexadecimal and returns the fallback key; it never
            // throws.
            logger.LogWarning($"ftChargeItemCase {chargeItemCase:x} is not supported. Default NotDetectable (0,00% - UmsatzsteuerNichtErmittelbar) used.");
            return VatKeys.NotDetectable;
        }
    }
}
