/*
 * Extension methods on ChargeItem that feed the DSFinVK export. The VAT amount, key, rate and
 * definition lookups delegate to the long-based helpers in ChargeItemCaseExtensions, passing the
 * item's own VATRate and its Moment, which falls back to the receipt moment supplied by the
 * caller. GetBusinessCaseType maps the lowest 16 bits of ftChargeItemCase onto a business-case
 * name, logging a warning and defaulting to Umsatz for unlisted codes. The in-house consumption
 * check reads a separate nibble of the same case code.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.DSFinVK.Constants;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK.Extensions
{
    public static class ChargeItemExtensions
    {
        public static bool IsInHouseConsumption(this ChargeItem chargeItem)
        {
            // True whenever bits 16–19 hold anything other than 1: 0x00010013 gives false, while
            // 0x00000013 and 0x00020013 both give true.
            return (chargeItem.ftChargeItemCase & 0x000f0000) != 0x00010000;
        }

        public static decimal CalculateVAT(this ChargeItem chargeItem, ILogger logger, DateTime cbReceiptMoment)
        {
            // An explicit VATAmount always wins. Only when it is null is the VAT derived from
            // Amount and the resolved rate, and that rate is the item's VATRate whenever VATRate
            // is nonzero.
            if (chargeItem.VATAmount == null)
            {
                var vatRate = GetVATRate(chargeItem, logger, cbReceiptMoment);
                return TaxCalculator.CalculateVAT(chargeItem.Amount, vatRate);
            }
            return chargeItem.VATAmount.Value;
        }

        public static int GetVATKey(this ChargeItem chargeItem, ILogger logger, DateTime cbReceiptMoment)
        {
            // The item's Moment takes precedence; the receipt moment is used only when Moment is
            // null, and the chosen moment decides which historic window applies.
            return chargeItem.ftChargeItemCase.GetVATKey(logger, chargeItem.VATRate, chargeItem.Moment.GetValueOrDefault(cbReceiptMoment));
        }

        public static string? GetVATDefinition(this ChargeItem chargeItem, ILogger logger)
        {
            // A description from the item's deserialized case data wins. Otherwise the key's
            // standard definition is looked up, using the current clock when the item has no
            // Moment, so a historic key here can depend on when the export runs rather than on the
            // receipt.
            return SerializationHelper.GetChargeItemCaseData(chargeItem)?.VatDefinitionDescription ?? DSFinVKConstants.VatDefinition.GetVatDefinition(chargeItem.GetVATKey(logger, chargeItem.Moment ?? DateTime.Now));
        }

        public static decimal GetVATRate(this ChargeItem chargeItem, ILogger logger, DateTime cbReceiptMoment)
        {
            return chargeItem.ftChargeItemCase.GetVATRate(logger, chargeItem.VATRate, chargeItem.Moment.GetValueOrDefault(cbReceiptMoment));
        }

        /// <summary>
        /// Follows the same code blocks as GetBaseVatKey, with two differences: 0x00 is Umsatz here
        /// while its VAT key is NotDetectable, and 0xA1/0xA2 are Umsatz while their VAT key is
        /// NotTaxable. Only the lowest 16 bits matter, e.g. 0x4445000000000013 masks to 0x13, which
        /// gives Umsatz.
        /// </summary>
        [SuppressMessage("Minor Code Smell", "S3358:Ternary operators should not be nested", Justification = "Increases readability")]
        public static string GetBusinessCaseType(this ChargeItem chargeItem, ILogger logger)
        {
            var ftChargeCase = chargeItem.ftChargeItemCase & 0x0000FFFF; // just process the lowest 2 bytes
            switch (ftChargeCase)
            {
                // Sales
                case >= 0x00 and <= 0x07:
                case >= 0x11 and <= 0x17:
                case >= 0x19 and <= 0x1F:
                case 0xA1:
                case 0xA2:
                    return "Umsatz";
                // Pfand
                case >= 0x21 and <= 0x27:
                    return "Pfand";
                // PfandRueckzahlung
                case >= 0x29 and <= 0x2F:
                    return "PfandRueckzahlung";
                // Rabatt
                case >= 0x31 and <= 0x37:
                    return "Rabatt";
                // Aufschlag
                case >= 0x39 and <= 0x3F:
                    return "Aufschlag";
                // ZuschussUnecht
                case >= 0x41 and <= 0x47:
                    return "ZuschussUnecht";
                // ZuschussEcht
                case 0x49:
                    return "ZuschussEcht";
                // TrinkgeldAG
                case >= 0x51 and <= 0x57:
                    return "TrinkgeldAG";
                // TrinkgeldAN
                case 0x59:
                    return "TrinkgeldAN";
                // MehrzweckgutscheinKauf
                case 0x60:
                    return "MehrzweckgutscheinKauf";
                // EinzweckgutscheinKauf
                case >= 0x61 and <= 0x67:
                    return "EinzweckgutscheinKauf";
                // MehrzweckgutscheinEinloesung
                case 0x68:
                    return "MehrzweckgutscheinEinloesung";
                // EinzweckgutscheinEinloesung
                case >= 0x69 and <= 0x6F:
                    return "EinzweckgutscheinEinloesung";
                // correction for prepayment
                // Forderungsentstehung
                case >= 0x71 and <= 0x77:
                    return "Forderungsentstehung";
                // Forderungsaufloesung
                case >= 0x79 and <= 0x7F:
                    return "Forderungsaufloesung";
                // correction for payment
                // Anzahlungseinstellung
                case >= 0x81 and <= 0x87:
                    return "Anzahlungseinstellung";
                // Anzahlungsaufloesung
                case >= 0x89 and <= 0x8F:
                    return "Anzahlungsaufloesung";
                // Anfangsbestand
                case 0x90:
                    // The single codes 0x90–0x97 are cash movements, and each of them is
                    // NotTaxable in GetBaseVatKey.
                    return "Anfangsbestand";
                // Privatentnahme
                case 0x91:
                    return "Privatentnahme";
                // Privateinlage
                case 0x92:
                    return "Privateinlage";
                // Geldtransit
                case 0x93:
                    return "Geldtransit";
                // Lohnzahlung
                case 0x94:
                    return "Lohnzahlung";
                // Einzahlung
                case 0x95:
                    return "Einzahlung";
                // Auszahlung
                case 0x96:
                    return "Auszahlung";
                // DifferenzSollIst
                case 0x97:
                    return "DifferenzSollIst";
                // Any code outside the listed ranges, such as 0x18, 0x48 or 0x98, is reported and
                // booked as Umsatz instead of being rejected.
                default:
                    return GetDefaultRevenue(logger, chargeItem.ftChargeItemCase);
            }
        }
        private static string GetDefaultRevenue(ILogger logger, long chargeItemCase)
        {
            // Logs the full case code in hexadecimal, not just the masked low bits.
            logger.LogWarning($"ftChargeItemCase {chargeItemCase:x} is not supported. Default BusinessCaseTypes Revenue (Umsatz) used.");
            return "Umsatz";
        }
    }
}
