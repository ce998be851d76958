/*
 * Builds the per-currency cash totals (ZWaehrung rows) for one closing. Only non-null cash pay
 * items are used, and each is paired with its deserialized case data. A EUR row is always yielded
 * first, with amount 0 when there are no such items. One row then follows for each foreign
 * currency code found in the case data.
 */
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.CashpointClosing;
using jalrobex.ifPOS.v1;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrobex.Exports.DSFinVK.Factories.CashpointClosing
{
    public class ZWaehrungenFactory
    {
        private const string MAIN_CURRENCY = "EUR";

        private readonly DSFinVKParameters _parameters;

        public ZWaehrungenFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// As an iterator, this runs only when the result is enumerated, and the payItems query is
        /// evaluated again for the EUR sum and for the grouping, which deserializes the case data
        /// each time.
        /// </summary>
        public IEnumerable<ZWaehrung> Create(IEnumerable<ReceiptRequest> requests, long zNumber, DateTime dailyClosingMoment)
        {
            var payItems = requests.Where(x => x.cbPayItems != null)
                                            .SelectMany(x => x.cbPayItems)
                                            .Where(x => x != null && x.IsCashPaymentType())
                                            .Select(x => (PayItem: x, CaseData: SerializationHelper.GetPayItemCaseData(x)));

            yield return new ZWaehrung
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                ZAHLART_WAEH = MAIN_CURRENCY,
                ZAHLART_BETRAG_WAEH = payItems.Where(x => !x.PayItem.HasForeignCurrency(x.CaseData)).Sum(x => CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.PayItem.Amount))
            };

            // Items with no case data or no currency code fall into the null-key group, which is
            // dropped.
            var foreignCurrencyPayItems =
                payItems.GroupBy(x => x.CaseData?.CurrencyCode)
                        .Where(x => x.Key != null);

            foreach (var group in foreignCurrencyPayItems)
            {
                // ForeignCurrencyAmount takes the place of Amount but still goes through GetAmount
                // with the item's case and quantity; a missing value counts as 0.
                var foreignCurrencyAmount = group.Sum(x => CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.CaseData.ForeignCurrencyAmount.GetValueOrDefault()));

                yield return new ZWaehrung
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    ZAHLART_WAEH = group.Key,
                    ZAHLART_BETRAG_WAEH = foreignCurrencyAmount
                };
            }
        }
    }
}
