/*
 * Table-driven tests of the mapping extensions that turn charge items, pay items and receipt
 * requests into export values: VAT key and rate, business case type, payment type, bon type, TSE
 * process type and the signed amount. Each row gives only the low part of a case, which the test
 * ORs into the DE constant. Every call takes NullLogger.Instance, so any logging during mapping is
 * discarded.
 */
using System;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace jalrobex.Exports.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// These high bits are shared by every case in this class, so each row lists only the bits
        /// it varies.
        /// </summary>
        private const long DE = 0x4445000000000000;

        [Theory]
        [InlineData(0x01, 0, "2026-01-01", 1, 19.0)]
        [InlineData(0x01, 19, "2020-08-01", 11, 19.0)]
        [InlineData(0x01, 16, "2021-02-01", 21, 16.0)]
        [InlineData(0x02, 7, "2020-08-01", 12, 7.0)]
        [InlineData(0x02, 5, "2021-02-01", 22, 5.0)]
        [InlineData(0x02, 7, "2020-06-30", 2, 7.0)]
        [InlineData(0x00, 0, "2026-01-01", 7, 0.0)]
        [InlineData(0x07, 10.7, "2026-01-01", 2070, 10.7)]
        [InlineData(0x49, 0, "2026-01-01", 5, 0.0)]
        [InlineData(0xFF, 0, "2026-01-01", 7, 0.0)]
        public void VatKeyAndRate_FollowTheCaseTheRateSentAndTheDate(long chargeItemCase, double sentRate, string moment, int key, double rate)
        {
            // Amount and quantity stay fixed; only case, sent rate and date vary. Worked rows:
            // case 0x01 sent 0 gives key 1 and rate 19, so a zero sent rate is replaced; case 0x01
            // sent 16 gives key 21 and keeps 16; case 0x07 sent 10.7 gives key 2070 and keeps
            // 10.7.
            var item = new ChargeItem { ftChargeItemCase = DE | chargeItemCase, VATRate = (decimal)sentRate, Amount = 119, Quantity = 1 };
            var date = DateTime.Parse(moment);
            Assert.Equal(key, item.GetVATKey(NullLogger.Instance, date));
            Assert.Equal((decimal)rate, item.GetVATRate(NullLogger.Instance, date));
        }

        [Theory]
        [InlineData(0x01, "Umsatz")]
        [InlineData(0x22, "Pfand")]
        [InlineData(0x33, "Rabatt")]
        [InlineData(0x60, "MehrzweckgutscheinKauf")]
        [InlineData(0x91, "Privatentnahme")]
        [InlineData(0xFF, "Umsatz")]
        public void ChargeItemBusinessCase_FollowsTheCase(long chargeItemCase, string expected)
        {
            // Case 0xFF gives "Umsatz", the same result as 0x01.
            Assert.Equal(expected, new ChargeItem { ftChargeItemCase = DE | chargeItemCase }.GetBusinessCaseType(NullLogger.Instance));
        }

        [Theory]
        [InlineData(0x01, "Bar", false, 10, null)]
        [InlineData(0x0a, null, false, 10, "Umsatz")]
        [InlineData(0x13, null, false, 10, "Privatentnahme")]
        [InlineData(0x13, null, false, -10, "Privateinlage")]
        [InlineData(0x13, null, true, -10, "Privatentnahme")]
        public void PayItem_IsAPaymentTypeOrBecomesABusinessCase(long payItemCase, string paymentType, bool voidReceipt, double amount, string businessCase)
        {
            // Only the receipt case matters on the request: 0x40001 when voidReceipt is set, 0x1
            // otherwise.
            var payItem = new PayItem { ftPayItemCase = DE | payItemCase, Amount = (decimal)amount };
            var request = new ReceiptRequest { ftReceiptCase = DE | (voidReceipt ? 0x40001 : 0x1) };
            Assert.Equal(paymentType, payItem.GetPaymentType());
            // A pay item must be transformed exactly when it has no payment type; for one that has
            // a type, such as 0x01 "Bar", GetBusinessCaseType throws ArgumentException.
            Assert.Equal(paymentType == null, payItem.MustBeTransformedToBusinessCase());
            if (businessCase == null)
            {
                Assert.Throws<ArgumentException>(() => payItem.GetBusinessCaseType(request));
            }
            else
            {
                // For case 0x13 the amount's sign picks the business case: +10 gives
                // "Privatentnahme" and -10 gives "Privateinlage", but with the void case -10 gives
                // "Privatentnahme" again.
                Assert.Equal(businessCase, payItem.GetBusinessCaseType(request));
            }
        }

        [Theory]
        [InlineData(0x0001, false, "Beleg", "Kassenbeleg-V1")]
        [InlineData(0x20001, false, "AVTraining", "Kassenbeleg-V1")]
        [InlineData(0x0007, false, "AVSonstige", "SonstigerVorgang")]
        [InlineData(0x0009, true, "Beleg", "")]
        [InlineData(0x0009, false, "AVBestellung", "")]
        [InlineData(0x0010, true, "Beleg", "Kassenbeleg-V1")]
        [InlineData(0x0010, false, "AVBestellung", "Bestellung-V1")]
        [InlineData(0x0016, false, "AVBelegstorno", "Kassenbeleg-V1")]
        public void BonAndProcessType_FollowTheReceiptCase(long receiptCase, bool withPayItems, string bonType, string processType)
        {
            // Only whether cbPayItems is empty matters here: cases 0x0009 and 0x0010 give "Beleg"
            // with a pay item and "AVBestellung" without, and 0x0009 gives an empty process type
            // either way.
            var request = new ReceiptRequest { ftReceiptCase = DE | receiptCase, cbPayItems = withPayItems ? new[] { new PayItem() } : new PayItem[0] };
            Assert.Equal(bonType, request.GetBonType());
            Assert.Equal(processType, request.GetTseProcessType());
        }

        [Theory]
        [InlineData(0x01, 1, 5, 5)]
        [InlineData(0x01, 1, -5, -5)]
        [InlineData(0x01, -1, 5, -5)]
        [InlineData(0x0100_0001, 1, 5, -5)]
        public void Amount_IsNegativeForNegativeAmountsQuantitiesAndCancelledPositions(long itemCase, double quantity, double amount, double expected)
        {
            // The sign comes from any one of three sources: a negative amount, a negative quantity
            // (-1 × 5 gives -5), or the 0x0100_0000 bit in the case (5 gives -5).
            Assert.Equal((decimal)expected, CalculationHelper.GetAmount(DE | itemCase, (decimal)quantity, (decimal)amount));
        }
    }
}
