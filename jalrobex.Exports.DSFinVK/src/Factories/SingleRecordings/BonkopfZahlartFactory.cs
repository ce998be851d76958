/*
 * Builds the payment-type rows for one receipt entry as a lazily evaluated sequence. For
 * receipt-process requests, it groups the non-null pay items that are not transformed into
 * business cases by payment type, display name and currency code. Each group yields one row with
 * summed base-currency and foreign-currency amounts, and groups whose payment type is null are
 * dropped. Other requests yield one row of type "Keine" with a base amount of 0. Because of yield
 * return, no work is done until enumeration, and it is redone on every enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonkopfZahlartFactory
    {
        private readonly DSFinVKParameters _parameters;

        public BonkopfZahlartFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        public IEnumerable<BonkopfZahlart> Create(ReceiptEntry kassenbeleg, long zNumber, DateTime dailyClosingMoment)
        {
            var request = kassenbeleg.ReceiptRequest;
            var response = kassenbeleg.ReceiptResponse;
            if (request.IsReceiptProcessType())
            {
                // The pay item case data is parsed once per item through let, then reused for both
                // the grouping key and the sums.
                var groupedByPayItemType = from x in request.cbPayItems ?? Enumerable.Empty<PayItem>()
                                           where x != null && !x.MustBeTransformedToBusinessCase()
                                           let data = SerializationHelper.GetPayItemCaseData(x)
                                           let type = x.GetPaymentType()
                                           select new
                                           {
                                               PayItem = x,
                                               data,
                                               type
                                           } into item
                                           group item by new
                                           {
                                               // The name is the data's ItemCaseName, falling back
                                               // to the pay item Description when the data or that
                                               // name is null. Items differing only in name
                                               // therefore land in separate rows.
                                               PaymentType = item.type,
                                               PaymentName = item.data?.ItemCaseName ?? item.PayItem.Description,
                                               CurrencyCode = item.data?.CurrencyCode
                                           } into paymentGroup
                                           where paymentGroup.Key.PaymentType != null
                                           select paymentGroup;

                foreach (var paymentGroup in groupedByPayItemType)
                {
                    // When the group has a currency code, the base amount sums only items whose
                    // data carries BaseCurrencyAmount, and the rest count as 0. Without a code it
                    // sums the pay item Amount. Both paths sign the value through GetAmount using
                    // the case and quantity.
                    var baseCurrencyAmount = !String.IsNullOrEmpty(paymentGroup.Key.CurrencyCode) ? paymentGroup.Sum(x => x.data != null && x.data.BaseCurrencyAmount.HasValue ? CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.data.BaseCurrencyAmount.Value) : 0) :
                        paymentGroup.Sum(x => CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.PayItem.Amount));
                    // The foreign amount comes only from ForeignCurrencyAmount in the case data,
                    // so groups without that data sum to 0.
                    var foreignCurrencyAmount = paymentGroup.Sum(x => x.data != null && x.data.ForeignCurrencyAmount.HasValue ? CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.data.ForeignCurrencyAmount.Value) : 0);

                    // Sums of exactly 0 are written as null, so an empty foreign amount leaves
                    // ZAHLWAEH_BETRAG unset.
                    yield return new BonkopfZahlart
                    {
                        Z_KASSE_ID = _parameters.CashboxIdentification,
                        Z_ERSTELLUNG = dailyClosingMoment,
                        Z_NR = zNumber,
                        BON_ID = response.ftReceiptIdentification,
                        ZAHLART_TYP = paymentGroup.Key.PaymentType,
                        ZAHLART_NAME = paymentGroup.Key.PaymentName,
                        ZAHLWAEH_CODE = paymentGroup.Key.CurrencyCode,
                        BASISWAEH_BETRAG = baseCurrencyAmount != 0 ? baseCurrencyAmount : null,
                        ZAHLWAEH_BETRAG = foreignCurrencyAmount != 0 ? foreignCurrencyAmount : null,
                    };
                }
            }
            else
            {
                // Non-receipt requests still get one payment row, so each receipt appears in this
                // table.
                yield return new BonkopfZahlart
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                    ZAHLART_TYP = "Keine",
                    BASISWAEH_BETRAG = 0
                };
            }
        }
    }
}
