/*
 * Builds the business-case turnover rows (ZGVTyp) for one closing from receipt requests. Charge
 * items are grouped by business case type, VAT key and agency id, and each group yields gross, tax
 * and net sums. Pay items that must be transformed into business cases are grouped the same way,
 * but always under NON_TAXABLE_ID. Pay-item groups are processed after charge-item groups so that
 * they can merge into a charge-item row with the same key, adding to its gross and net but not to
 * its tax.
 */
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.CashpointClosing;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrobex.Exports.DSFinVK.Factories.CashpointClosing
{
    public class ZGVTypFactory
    {
        /// <summary>
        /// VAT key given to every pay-item group; such groups carry no tax amount of their own.
        /// </summary>
        private const int NON_TAXABLE_ID = 5;

        private readonly DSFinVKParameters _parameters;
        private readonly ILogger _logger;

        public ZGVTypFactory(DSFinVKParameters parameters, ILogger logger)
        {
            _parameters = parameters;
            _logger = logger;
        }

        public IEnumerable<ZGVTyp> Create(IEnumerable<ReceiptRequest> requests, long zNumber, DateTime dailyClosingMoment)
        {
            // Each charge item is paired with its receipt moment because its VAT key and VAT
            // amount are resolved against that moment; null item lists and null items are dropped.
            var chargeItems = requests.Where(x => x.cbChargeItems != null)
                                      .SelectMany(x => x.cbChargeItems.Select(ci => (ci, x.cbReceiptMoment)).Where(y => y.ci != null));

            // The originating request is kept with each pay item because the item's business case
            // type is derived with the request.
            var payItems = requests.Where(x => x.cbPayItems != null)
                                      .SelectMany(x => x.cbPayItems.Select(pi => (pi, x.cbReceiptMoment, request: x)).Where(y => y.pi != null && y.pi.MustBeTransformedToBusinessCase()));

            var groupedByChargeItemCase = chargeItems.GroupBy(x => (GvTyp: x.ci.GetBusinessCaseType(_logger), VatKey: x.ci.GetVATKey(_logger, x.cbReceiptMoment), AgencyId: GetAgencyId(x.ci)));

            var groupedByPayItemCase = payItems.GroupBy(x => (GvTyp: x.pi.GetBusinessCaseType(x.request), VatKey: NON_TAXABLE_ID, AgencyId: GetAgencyId(x.pi)));

            var zGvTyps = new List<ZGVTyp>();

            foreach (var group in groupedByChargeItemCase)
            {
                var turnoverGross = group.Sum(x => CalculationHelper.GetAmount(x.ci.ftChargeItemCase, x.ci.Quantity, x.ci.Amount));

                // Tax takes its sign from the item's amount sign, not from CalculateVAT: an item
                // whose sign is -1 adds -19 whether its VAT comes back as 19 or -19. Net is gross
                // minus this sum, so gross 119 and tax 19 give net 100.
                var taxSum = group.Sum(x => Math.Abs(x.ci.CalculateVAT(_logger, x.cbReceiptMoment)) * CalculationHelper.GetSignOfAmount(x.ci.ftChargeItemCase, x.ci.Quantity, x.ci.Amount));

                zGvTyps.Add(new ZGVTyp
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    GV_TYP = group.Key.GvTyp,
                    GV_NAME = string.Empty,
                    AGENTUR_ID = group.Key.AgencyId,
                    UST_SCHLUESSEL = group.Key.VatKey,
                    Z_UMS_BRUTTO = turnoverGross,
                    Z_UMS_NETTO = turnoverGross - taxSum,
                    Z_UST = taxSum
                });
            }

            foreach (var group in groupedByPayItemCase)
            {
                var businessCaseZGV = group.Sum(x => CalculationHelper.InverseAmountOnPayitemReceivable(CalculationHelper.GetAmount(x.pi.ftPayItemCase, x.pi.Quantity, x.pi.Amount)));

                // Pay-item keys are distinct from one another, so a match can only be a
                // charge-item row with the same type, agency and VAT key.
                var businessTyp = zGvTyps.FirstOrDefault(x => x.GV_TYP == group.Key.GvTyp && x.AGENTUR_ID == group.Key.AgencyId && x.UST_SCHLUESSEL == group.Key.VatKey);

                if (businessTyp != null)
                {
                    businessTyp.Z_UMS_BRUTTO += businessCaseZGV;
                    businessTyp.Z_UMS_NETTO += businessCaseZGV;
                }
                else
                {
                    zGvTyps.Add(new ZGVTyp
                    {
                        Z_KASSE_ID = _parameters.CashboxIdentification,
                        Z_ERSTELLUNG = dailyClosingMoment,
                        Z_NR = zNumber,
                        GV_TYP = group.Key.GvTyp,
                        GV_NAME = string.Empty,
                        AGENTUR_ID = group.Key.AgencyId,
                        UST_SCHLUESSEL = group.Key.VatKey,
                        Z_UMS_BRUTTO = businessCaseZGV,
                        Z_UMS_NETTO = businessCaseZGV,
                        Z_UST = 0
                    });
                }
            }


            return zGvTyps;
        }

        /// <summary>
        /// Both overloads read the agency GUID from the item's case data; when no case data is
        /// found, null is passed to AgencyIdProvider.GetIdByGuid.
        /// </summary>
        private long GetAgencyId(ChargeItem chargeItem)
        {
            return AgencyIdProvider.GetIdByGuid(SerializationHelper.GetChargeItemCaseData(chargeItem)?.AgencyId);
        }

        private long GetAgencyId(PayItem payItem)
        {
            return AgencyIdProvider.GetIdByGuid(SerializationHelper.GetPayItemCaseData(payItem)?.AgencyId);
        }
    }
}
