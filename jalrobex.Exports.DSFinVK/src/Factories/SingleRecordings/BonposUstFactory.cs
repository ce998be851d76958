/*
 * Builds the BonposUst rows, one per line of a receipt entry, each splitting the line's gross
 * amount into net and VAT. For receipt-process requests, charge items come first, followed by the
 * pay items that MustBeTransformedToBusinessCase, whose positions continue after the charge items.
 * Every other request yields charge-item rows only. A charge-item row takes its VAT size from the
 * item's VAT calculation and its sign from the item's amount. A pay-item row is not taxable, and
 * its inverted amount serves as both gross and net.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging;
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonposUstFactory
    {
        private readonly DSFinVKParameters _parameters;
        private readonly ILogger _logger;

        public BonposUstFactory(DSFinVKParameters parameters, ILogger logger)
        {
            _parameters = parameters;
            _logger = logger;
        }

        /// <summary>
        /// zNumber and dailyClosingMoment identify the daily closing and are copied unchanged into
        /// every row.
        /// </summary>
        public IEnumerable<BonposUst> Create(ReceiptEntry receiptEntry, long zNumber, DateTime dailyClosingMoment)
        {
            var request = receiptEntry.ReceiptRequest;
            var response = receiptEntry.ReceiptResponse;

            if (request.IsReceiptProcessType())
            {
                // The index is the 0-based position in cbChargeItems and becomes POS_ZEILE; a null
                // cbChargeItems list gives an empty sequence.
                var bonposUstFromChargeItems = request.cbChargeItems?.Select((chargeItem, index) => Create(index, chargeItem, response, request.cbReceiptMoment, zNumber, dailyClosingMoment))
                                               ?? Enumerable.Empty<BonposUst>();

                // Pay-item positions follow the charge items: with 3 charge items, the first
                // qualifying pay item gets 0 + 3 = 3. The index counts only pay items that pass
                // the filter, and null entries are skipped.
                var bonposUstFromPayItems = request.cbPayItems?.Where(x => x != null && x.MustBeTransformedToBusinessCase()).Select((payItem, index) => Create(index + bonposUstFromChargeItems.Count(), payItem, response, request, zNumber, dailyClosingMoment))
                     ?? Enumerable.Empty<BonposUst>();

                return bonposUstFromChargeItems.Concat(bonposUstFromPayItems);
            }
            else
            {
                // A null or empty cbChargeItems list makes the comparison false, so the method
                // returns an empty list; otherwise the rows are materialized with ToList.
                if (request.cbChargeItems?.Count() > 0)
                {
                    return request.cbChargeItems?.Select((chargeItem, index) => Create(index, chargeItem, response, request.cbReceiptMoment, zNumber, dailyClosingMoment))
                                              .ToList()
                                              ?? new List<BonposUst>();
                }
                else return new List<BonposUst>();
            }
        }

        /// <summary>
        /// The VAT magnitude comes from CalculateVAT, and its sign is taken from the amount so that
        /// VAT follows the gross. For example, if GetAmount gives -11.90, the sign is -1 and
        /// CalculateVAT gives 1.90, then POS_UST = -1.90 and POS_NETTO = -11.90 - (-1.90) = -10.00.
        /// </summary>
        private BonposUst Create(int position, ChargeItem chargeItem, ReceiptResponse response, DateTime cbReceiptMoment, long zNumber, DateTime dailyClosingMoment)
        {
            var amount = CalculationHelper.GetAmount(chargeItem.ftChargeItemCase, chargeItem.Quantity, chargeItem.Amount);
            var vat = Math.Abs(chargeItem.CalculateVAT(_logger, cbReceiptMoment)) * CalculationHelper.GetSignOfAmount(chargeItem.ftChargeItemCase, chargeItem.Quantity, chargeItem.Amount);
            return new BonposUst
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                BON_ID = response.ftReceiptIdentification,
                POS_ZEILE = position.ToString(CultureInfo.InvariantCulture),
                UST_SCHLUESSEL = chargeItem.GetVATKey(_logger, cbReceiptMoment),
                POS_BRUTTO = amount,
                POS_NETTO = amount - vat,
                POS_UST = vat
            };
        }

        /// <summary>
        /// Pay items carry no VAT, so gross equals net, POS_UST is zero and the key is NotTaxable;
        /// InverseAmount supplies the amount.
        /// </summary>
        private BonposUst Create(int position, PayItem payItem, ReceiptResponse response, ReceiptRequest request, long zNumber, DateTime dailyClosingMoment)
        {
            var amount = payItem.InverseAmount();
            return new BonposUst
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                BON_ID = response.ftReceiptIdentification,
                POS_ZEILE = position.ToString(CultureInfo.InvariantCulture),
                UST_SCHLUESSEL = DSFinVKConstants.VatKeys.NotTaxable,
                POS_BRUTTO = amount,
                POS_NETTO = amount,
                POS_UST = decimal.Zero
            };
        }
    }
}
