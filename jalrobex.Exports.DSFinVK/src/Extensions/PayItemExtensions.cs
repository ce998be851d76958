/*
 * Classifies pay items for the DSFinVK export by the lowest 16 bits of ftPayItemCase.
 * GetPaymentType returns a payment-type name for means of payment and null for every other code.
 * That null is what MustBeTransformedToBusinessCase tests, and only such items may be passed to
 * GetBusinessCaseType, which names a business case instead. For several codes the business case
 * depends on the sign of the amount and flips on void receipts.
 */
using System;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.Common.Models;
using jalrobex.ifPOS.v1;

namespace jalrobex.Exports.DSFinVK.Extensions
{
    public static class PayItemExtensions
    {
        public static bool HasForeignCurrency(this PayItem payItem, PayItemCaseData payItemCase)
        {
            // Both the currency code and the base-currency amount must be present; a null
            // payItemCase short-circuits to false.
            return (payItemCase?.CurrencyCode is not null) && (payItemCase.BaseCurrencyAmount is not null);
        }

        public static string? GetBusinessCaseType(this PayItem payItem, ReceiptRequest request)
        {
            // Items that already map to a payment type, e.g. code 0x01 (Bar), throw here.
            if (!payItem.MustBeTransformedToBusinessCase())
            {
                throw new ArgumentException($"The given Pay Item must not be transformed to a business case (ftPayItemCase: {payItem.ftPayItemCase}).");
            }

            var paymentBaseType = payItem.ftPayItemCase & 0x0000FFFF; // we ne only the first 2 bytes
            // Codes with a payment type never reach this switch, and codes with neither mapping,
            // such as 0x18, return null.
            return paymentBaseType switch
            {
                0x0000000a => "Umsatz",
                0x0000000d => ReverseIfVoidReceipt(request, payItem.Amount < 0, "MehrzweckgutscheinKauf", "MehrzweckgutscheinEinloesung"),
                0x0000000e => ReverseIfVoidReceipt(request, payItem.Amount < 0, "Forderungsaufloesung", "Forderungsentstehung"),
                0x0000000f => ReverseIfVoidReceipt(request, payItem.Amount < 0, "Anzahlungseinstellung", "Anzahlungsaufloesung"),
                0x00000010 => "TrinkgeldAN",
                0x00000011 => "ZuschussEcht",
                0x00000012 => "Anfangsbestand",
                0x00000013 => ReverseIfVoidReceipt(request, payItem.Amount < 0, "Privateinlage", "Privatentnahme"),
                0x00000014 => "Geldtransit",
                0x00000015 => "Lohnzahlung",
                0x00000016 => ReverseIfVoidReceipt(request, payItem.Amount < 0, "Einzahlung", "Auszahlung"),
                0x00000017 => "DifferenzSollIst",
                _ => null,
            };
        }

        /// <summary>
        /// Picks resultIfTrue when the condition holds and swaps the choice on void receipts.
        /// Example for 0x0d: Amount -10 gives MehrzweckgutscheinKauf on a normal receipt and
        /// MehrzweckgutscheinEinloesung on a void one. An Amount of 0 counts as not negative.
        /// </summary>
        private static string ReverseIfVoidReceipt(ReceiptRequest request, bool condition, string resultIfTrue, string resultIfFalse)
            => request.IsVoidReceipt() ? (condition ? resultIfFalse : resultIfTrue) : (condition ? resultIfTrue : resultIfFalse);

        public static string? GetPaymentType(this PayItem payItem)
        {
            var paymentBaseType = payItem.ftPayItemCase & 0x0000FFFF; // we ne only the first 2 bytes
            // Code 0x0a, codes 0x0d–0x17 and any unlisted code return null, which marks the item
            // as a business case.
            return paymentBaseType switch
            {
                0x00000000 => "Bar",             // Default
                0x00000001 => "Bar",             // Cash
                0x00000002 => "Bar",             // Card
                0x00000003 => "Unbar",           // Voucher
                0x00000004 => "ECKarte",         // Debit-Card
                0x00000005 => "Kreditkarte",     // Credit-Card
                0x00000006 => "ElZahlungsdienstleister",// E-Wallet
                0x00000007 => "Guthabenkarte",   // Miles & More
                0x00000008 => "Unbar",           // Online Payment
                0x00000009 => "Unbar",           // Check
                0x0000000b => "Bar",             // Foreign Cash
                0x0000000c => "Bar",             // Foreign Card
                _ => null,
            };
        }

        /// <summary>
        /// Compares the returned name, so codes 0x00–0x02, 0x0b and 0x0c all count as cash.
        /// </summary>
        public static bool IsCashPaymentType(this PayItem payItem) => payItem.GetPaymentType() == "Bar";

        public static bool MustBeTransformedToBusinessCase(this PayItem payItem) => payItem.GetPaymentType() == null;

        public static decimal InverseAmount(this PayItem payItem) => payItem.Amount * -1;
    }
}
