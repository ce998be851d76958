/*
 * Builds the VAT summary rows for one receipt entry. For receipt-process requests, it groups the
 * non-null charge items by VAT key and emits one row per key with gross, VAT and net. It then adds
 * the gross of pay items that must be transformed into business cases, either into the not-taxable
 * row or as a separate row. Other requests produce a single row that carries only the cashbox id,
 * Z number, closing moment and receipt identification, which every row shares.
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
using jalrobex.Exports.DSFinVK.Constants;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonkopfUstFactory
    {
        private readonly DSFinVKParameters _parameters;
        private readonly ILogger _logger;

        public BonkopfUstFactory(DSFinVKParameters parameters, ILogger logger)
        {
            _parameters = parameters;
            _logger = logger;
        }

        public IEnumerable<BonkopfUst> Create(ReceiptEntry kassenbeleg, long zNumber, DateTime dailyClosingMoment)
        {
            var request = kassenbeleg.ReceiptRequest;
            var response = kassenbeleg.ReceiptResponse;
            var result = new List<BonkopfUst>();

            if (request.IsReceiptProcessType())
            {
                // When cbChargeItems is null the grouping is null, and the loop falls back to an
                // empty sequence. The receipt moment goes into the VAT key lookup, so the key can
                // depend on when the receipt was issued.
                var groupingByVATKey = request.cbChargeItems?
                    .Where(x => x != null)
                    .GroupBy(x => x.GetVATKey(_logger, request.cbReceiptMoment));

                foreach (var group in groupingByVATKey ?? Enumerable.Empty<IGrouping<int, ChargeItem>>())
                {
                    var brutto = group.Sum(x => CalculationHelper.GetAmount(x.ftChargeItemCase, x.Quantity, x.Amount));
                    // The VAT is made absolute and then given the sign of the item amount, so
                    // returns carry negative VAT whatever sign CalculateVAT yields. For example,
                    // gross 119 and VAT 19 give net 100, while a returned item of the same values
                    // gives -119, -19 and -100.
                    var ust = group.Sum(x => Math.Abs(x.CalculateVAT(_logger, request.cbReceiptMoment)) * CalculationHelper.GetSignOfAmount(x.ftChargeItemCase, x.Quantity, x.Amount));
                    result.Add(new BonkopfUst
                    {
                        Z_KASSE_ID = _parameters.CashboxIdentification,
                        Z_ERSTELLUNG = dailyClosingMoment,
                        Z_NR = zNumber,
                        BON_ID = response.ftReceiptIdentification,
                        UST_SCHLUESSEL = group.Key,
                        BON_BRUTTO = brutto,
                        BON_NETTO = brutto - ust,
                        BON_UST = ust
                    });
                }

                // Grouping leaves at most one row per VAT key, so this finds the single
                // not-taxable row if charge items produced one.
                var notTaxableUst = result.FirstOrDefault(x => x.UST_SCHLUESSEL == DSFinVKConstants.VatKeys.NotTaxable);
                var fromTransformedPayItems = CreateFromTransformedPayItems(request, response, zNumber, dailyClosingMoment);
                // When merging, only gross and net are added, because the transformed row always
                // has zero VAT. A zero transformed gross adds nothing in either branch.
                if (notTaxableUst != null && fromTransformedPayItems.BON_BRUTTO != decimal.Zero)
                {
                    notTaxableUst.BON_BRUTTO += fromTransformedPayItems.BON_BRUTTO;
                    notTaxableUst.BON_NETTO += fromTransformedPayItems.BON_NETTO;
                }
                else if (fromTransformedPayItems.BON_BRUTTO != decimal.Zero)
                {
                    result.Add(fromTransformedPayItems);
                }
            }
            else
            {
                result.Add(new BonkopfUst
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                });
            }

            return result;
        }

        private BonkopfUst CreateFromTransformedPayItems(ReceiptRequest request, ReceiptResponse response, long zNumber, DateTime dailyClosingMoment)
        {
            // A null cbPayItems list gives a gross of 0. Each qualifying amount is first signed by
            // GetAmount and then passed through InverseAmountOnPayitemReceivable before summing.
            var brutto = request
                .cbPayItems?
                .Where(x => x.MustBeTransformedToBusinessCase())
                .Sum(x => CalculationHelper.InverseAmountOnPayitemReceivable(CalculationHelper.GetAmount(x.ftPayItemCase, x.Quantity, x.Amount))) ?? 0;
            // The row is always returned, even with a zero gross, and the caller decides whether
            // to use it. Net equals gross because these amounts carry no VAT.
            return new BonkopfUst
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                BON_ID = response.ftReceiptIdentification,
                UST_SCHLUESSEL = DSFinVKConstants.VatKeys.NotTaxable,
                BON_BRUTTO = brutto,
                BON_NETTO = brutto,
                BON_UST = 0
            };
        }
    }
}
