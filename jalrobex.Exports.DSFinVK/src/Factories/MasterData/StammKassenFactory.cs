/*
 * Builds one register row for each distinct point-of-sale system that appears in the day's receipt
 * requests. Brand, model and base currency come from the matching master data. Every row also gets
 * a flag telling whether any charge item in the closing has a VAT key that cannot be detected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalrobex.ifPOS.v1;
using jalrobex.storage.V0.MasterData;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.MasterData;
using jalrobex.Exports.DSFinVK.Extensions;
using Microsoft.Extensions.Logging;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Constants;


namespace jalrobex.Exports.DSFinVK.Factories.MasterData
{
    public class StammKassenFactory
    {
        private readonly ILogger _logger;
        private readonly DSFinVKParameters _parameters;

        public StammKassenFactory(DSFinVKParameters parameters, ILogger logger)
        {
            _parameters = parameters;
            _logger = logger;
        }

        public IEnumerable<StammKasse> Create(MasterDataConfiguration masterData, IList<ReceiptEntry> receiptEntries, long zNumber, DateTime dailyClosingMoment)
        {
            // The flag is computed once for the whole closing, so all rows carry the same value.
            // Because Create is an iterator, this runs on first enumeration.
            var nonDetectableVatId = DailyClosingContainsNonDetectableVatId(receiptEntries);

            // Null or empty system ids are dropped, and duplicates collapse in first-seen order.
            var posSystemIds = receiptEntries.Select(x => x.ReceiptRequest).Select(x => x.ftPosSystemId).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            foreach (var posSystemId in posSystemIds)
            {
                // Matching compares the master data id's string form with the request's text
                // exactly. With no match, brand and model are null and the currency falls back to
                // EUR.
                var posSystemMasterData = masterData?.PosSystems?.FirstOrDefault(x => x.PosSystemId.ToString() == posSystemId);
                var kasse = new StammKasse
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    KASSE_BRAND = posSystemMasterData?.Brand,
                    KASSE_MODELL = posSystemMasterData?.Model,
                    KASSE_SERIENNR = _parameters.CashboxIdentification,
                    KASSE_SW_BRAND = "jalrobex.Middleware",
                    KASSE_SW_VERSION = _parameters.MiddlewareVersion,
                    KASSE_BASISWAEH_CODE = posSystemMasterData == null ? "EUR" : posSystemMasterData.BaseCurrency,
                    KEINE_UST_ZUORDNUNG = nonDetectableVatId ? "1" : "0"
                };
                yield return kasse;
            }
        }

        /// <summary>
        /// Each non-null charge item is paired with its receipt's moment because the VAT key lookup
        /// takes that moment. Any stops at the first not-detectable key.
        /// </summary>
        private bool DailyClosingContainsNonDetectableVatId(IList<ReceiptEntry> receiptEntries)
        {
            return receiptEntries
                 .Select(x => x.ReceiptRequest)
                 .Where(x => x.cbChargeItems != null)
                 .SelectMany(x => x.cbChargeItems.Select(ci => (ci, x.cbReceiptMoment)).Where(x => x.ci != null))
                 .Any(x => x.ci.GetVATKey(_logger, x.cbReceiptMoment) == DSFinVKConstants.VatKeys.NotDetectable);
        }
    }
}
