/*
 * Builds the one closing summary row for a daily closing. It takes the Z number, closing time and
 * cashbox id, reads the start and end receipt ids from the receipt list, and totals the day's
 * payments. It also copies the account's name, address and tax ids from the master data. Only the
 * parameters are kept between calls, so each Create call stands alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalrobex.ifPOS.v1;
using jalrobex.storage.V0.MasterData;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.MasterData;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.DSFinVK.Constants;


namespace jalrobex.Exports.DSFinVK.Factories.MasterData
{
    public class StammAbschlussFactory
    {
        private readonly DSFinVKParameters _parameters;
        public StammAbschlussFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        public StammAbschluss Create(MasterDataConfiguration masterData, IList<ReceiptEntry> receiptEntries, long zNumber, DateTime dailyClosingMoment)
        {
            // The ids come from the first and last entries in list order. An empty list leaves
            // both null.
            var firstReceiptInDay = receiptEntries.FirstOrDefault()?.ReceiptResponse;
            var lastReceiptInDay = receiptEntries.LastOrDefault()?.ReceiptResponse;
            // Pay items are flattened from every request, skipping null requests, null items and
            // items that must become a business case, and each item is paired with its parsed case
            // data. The query is deferred, so each sum below runs it again and parses the case
            // data again.
            var payItems = receiptEntries.Select(x => x.ReceiptRequest).SelectMany(x => x?.cbPayItems ?? Enumerable.Empty<PayItem>()).Where(x => x != null && !x.MustBeTransformedToBusinessCase()).Select(x => new
            {
                PayItem = x,
                CaseData = SerializationHelper.GetPayItemCaseData(x)
            });

            // Cash items are a subset of the same query, so the cash total never counts an item
            // that the full total leaves out.
            var cashPayItems = payItems.Where(x => x.PayItem.IsCashPaymentType());

            // In both sums a foreign currency item uses the base currency amount from its case
            // data instead of its own amount, and GetAmount is applied with the item's case and
            // quantity.
            StammAbschluss stammAbschluss = new StammAbschluss
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                Z_BUCHUNGSTAG = "",
                TAXONOMIE_VERSION = TaskConstants.Versions.TAXONOMIE,
                Z_START_ID = firstReceiptInDay?.ftReceiptIdentification,
                Z_ENDE_ID = lastReceiptInDay?.ftReceiptIdentification,
                Z_SE_ZAHLUNGEN = payItems.Sum(x => x.PayItem.HasForeignCurrency(x.CaseData) ? CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.CaseData.BaseCurrencyAmount!.Value) : CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.PayItem.Amount)),
                Z_SE_BARZAHLUNGEN = cashPayItems.Sum(x => x.PayItem.HasForeignCurrency(x.CaseData) ? CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.CaseData.BaseCurrencyAmount!.Value) : CalculationHelper.GetAmount(x.PayItem.ftPayItemCase, x.PayItem.Quantity, x.PayItem.Amount)),
                NAME = masterData?.Account?.AccountName,
                STRASSE = masterData?.Account?.Street,
                PLZ = masterData?.Account?.Zip,
                ORT = masterData?.Account?.City,
                LAND = Conversion.From2DigitsTo3DigitsCountryCode(masterData?.Account?.Country),
                STNR = masterData?.Account?.TaxId,
                USTID = masterData?.Account?.VatId
            };
            return stammAbschluss;
        }
    }
}
