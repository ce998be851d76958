/*
 * Builds the VAT master-data rows (StammUst) for one closing from the charge items of the given
 * receipt entries. One row is produced for each distinct combination of VAT key, VAT definition
 * and VAT rate, each resolved per item against its receipt moment. If any pay item must be
 * transformed into a business case, a NON_TAXABLE_ID row is ensured, since ZGVTypFactory files
 * such pay items under that key. Rows are returned sorted by VAT key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalrobex.ifPOS.v1;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.MasterData;
using jalrobex.Exports.DSFinVK.Extensions;
using Microsoft.Extensions.Logging;
using jalrobex.Exports.DSFinVK.Constants;
using jalrobex.Exports.Common.Models;

namespace jalrobex.Exports.DSFinVK.Factories.MasterData
{
    public class StammUstFactory
    {
        private const int NON_TAXABLE_ID = 5;

        private readonly ILogger _logger;
        private readonly DSFinVKParameters _parameters;

        public StammUstFactory(DSFinVKParameters parameters, ILogger logger)
        {
            _parameters = parameters;
            _logger = logger;
        }

        public IEnumerable<StammUst> Create(IList<ReceiptEntry> receiptEntries, long zNumber, DateTime dailyClosingMoment)
        {
            // Zusammenfassung nach Steuersätzen
            var zReceiptRequests = receiptEntries.Select(x => x.ReceiptRequest);

            // Because the grouping key includes definition and rate, one VAT key can yield several
            // rows, for example when items with the same key resolve to different rates at
            // different receipt moments.
            var groupedByChargeItemVatKeys = zReceiptRequests.Where(x => x.cbChargeItems != null)
                                           .SelectMany(x => x.cbChargeItems.Select(ci => (ci, x.cbReceiptMoment)).Where(y => y.ci != null))
                                           .GroupBy(x => (VatKey: x.ci.GetVATKey(_logger, x.cbReceiptMoment), VatDefinition: x.ci.GetVATDefinition(_logger), VatRate: x.ci.GetVATRate(_logger, x.cbReceiptMoment)));
           
            // Only checked with Any() below, which stops at the first qualifying pay item.
            var payitems = zReceiptRequests.Where(x => x.cbPayItems != null)
                                            .SelectMany(x => x.cbPayItems.Select(pi => (pi, x.cbReceiptMoment)).Where(y => y.pi != null && y.pi.MustBeTransformedToBusinessCase()));
            var stammUsts = new List<StammUst>();
            foreach (var group in groupedByChargeItemVatKeys)
            {
                var sumA = group.Sum(x => x.ci.Amount);
                var sumB = group.Sum(x => x.ci.CalculateVAT(_logger, x.cbReceiptMoment));
                stammUsts.Add(new StammUst
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    UST_SCHLUESSEL = group.Key.VatKey,
                    UST_SATZ = group.Key.VatRate,
                    UST_BESCHR = group.Key.VatDefinition
                });
            }

            // Add non-taxable if non existant and any payitem represents a business case
            if (payitems.Any() && !stammUsts.Any(x => x.UST_SCHLUESSEL == NON_TAXABLE_ID))
            {
                // The added row uses rate 0 and takes its description from the constants lookup
                // for that key, because no charge item supplies one.
                stammUsts.Add(new StammUst
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    UST_SCHLUESSEL = NON_TAXABLE_ID,
                    UST_SATZ = 0,
                    UST_BESCHR = DSFinVKConstants.VatDefinition.GetVatDefinition(NON_TAXABLE_ID)
                });
            }

            // OrderBy is stable, so rows that share a VAT key keep the order in which their groups
            // were first seen.
            return stammUsts.OrderBy(x => x.UST_SCHLUESSEL);
        }
    }
}
