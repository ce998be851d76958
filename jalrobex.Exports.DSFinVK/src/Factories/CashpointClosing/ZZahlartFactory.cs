/*
 * Builds the per-payment-type totals of a daily closing, identified by zNumber, from a batch of
 * receipt requests. Pay items that are business cases are skipped, and the rest are grouped by
 * payment-type name and summed in their own amounts. Items carrying foreign-currency data are left
 * out of their group's sum. Their base-currency amounts are added to the Bar entry instead, which
 * is created if no cash group exists.
 */
using System.Collections.Generic;
using System.Linq;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.CashpointClosing;
using jalrobex.ifPOS.v1;

namespace jalrobex.Exports.DSFinVK.Factories.CashpointClosing
{
    public class ZZahlartFactory
    {
        private readonly DSFinVKParameters _parameters;

        public ZZahlartFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }
        public IEnumerable<ZZahlart> Create(IEnumerable<ReceiptRequest> requests, long zNumber, System.DateTime dailyClosingMoment)
        {
            // Null pay-item lists and null items are dropped, and each remaining item is paired
            // with its deserialized case data. The query is deferred, so it runs again for the
            // foreign-currency sum below.
            var payItems = requests.Where(x => x.cbPayItems != null).SelectMany(x => x.cbPayItems).Where(x => x is not null && !x.MustBeTransformedToBusinessCase()).Select(x => new
            {
                PayItem = x,
                CaseData = SerializationHelper.GetPayItemCaseData(x)
            });

            var payItemGroups = payItems.GroupBy(x => x.PayItem.GetPaymentType()).Where(x => x.Key is not null);

            var zzahlArts = new List<ZZahlart>();
            foreach (var payItemGroup in payItemGroups)
            {
                // A group holding only foreign-currency items still gets an entry, with an amount
                // of 0.
                var amount = payItemGroup.Where(x => !x.PayItem.HasForeignCurrency(x.CaseData)).Sum(x => x.PayItem.ftPayItemCase.GetAmount(x.PayItem.Quantity, x.PayItem.Amount));
                zzahlArts.Add(new ZZahlart
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    ZAHLART_TYP = payItemGroup.Key,
                    ZAHLART_NAME = string.Empty,
                    Z_ZAHLART_BETRAG = amount
                });
            }

            // Foreign amounts go to Bar whatever the item's own payment type: a Kreditkarte item
            // with a base amount of 50 raises Bar by its GetAmount result rather than its own
            // group.
            var cashInForeignCurrency = payItems.Where(x => x.PayItem.HasForeignCurrency(x.CaseData)).Sum(x => x.PayItem.ftPayItemCase.GetAmount(x.PayItem.Quantity, x.CaseData.BaseCurrencyAmount.Value));
            var cashZZahlart = zzahlArts.FirstOrDefault(x => x.ZAHLART_TYP == "Bar");
            // A zero total leaves the list unchanged, so no empty Bar entry is created.
            if (cashInForeignCurrency != 0)
            {
                if (cashZZahlart != null)
                {
                    cashZZahlart.Z_ZAHLART_BETRAG += cashInForeignCurrency;
                }
                else
                {
                    zzahlArts.Add(new ZZahlart
                    {
                        Z_KASSE_ID = _parameters.CashboxIdentification,
                        Z_ERSTELLUNG = dailyClosingMoment,
                        Z_NR = zNumber,
                        ZAHLART_TYP = "Bar",
                        ZAHLART_NAME = string.Empty,
                        Z_ZAHLART_BETRAG = cashInForeignCurrency
                    });
                }
            }

            return zzahlArts;
        }
    }
}
