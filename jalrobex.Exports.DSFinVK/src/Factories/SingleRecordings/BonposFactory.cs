/*
 * Builds the line-item rows for one receipt entry. Receipt-process requests get one row per charge
 * item, numbered from 0, followed by one row per pay item that must be transformed into a business
 * case, numbered on from the last charge item. Other requests get rows only for their charge
 * items, each with GV_TYP forced to "Umsatz", or an empty list when there are none. All rows take
 * the cashbox id from the parameters plus the given Z number, the closing moment and the receipt
 * identification.
 */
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
using System;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonposFactory
    {
        private readonly DSFinVKParameters _parameters;
        /// <summary>
        /// This field is used only to derive a product or money group id from the group text when
        /// the case data carries none.
        /// </summary>
        private readonly CRC32 _crc32;
        private readonly ILogger _logger;

        public BonposFactory(DSFinVKParameters parameters, ILogger logger)
        {
            _parameters = parameters;
            _crc32 = new CRC32();
            _logger = logger;
        }

        public IEnumerable<Bonpos> Create(ReceiptEntry receiptEntry, long zNumber, DateTime dailyClosingMoment)
        {
            var request = receiptEntry.ReceiptRequest;
            var response = receiptEntry.ReceiptResponse;
            IEnumerable<Bonpos> bonposList;
            if (request.IsReceiptProcessType())
            {
                // Select's index becomes the row position. The sequence stays lazy, so rows are
                // built only when the caller enumerates them.
                var bonposFromChargeItems = request
                    .cbChargeItems?
                        .Select((chargeItem, index) => Create(index, chargeItem, request, response, zNumber, dailyClosingMoment))
                        ?? Enumerable.Empty<Bonpos>();

                // Positions continue after the charge items. With three charge items, the first
                // transformed pay item gets position 3. The index counts only pay items that pass
                // the filter.
                var bonposFromPayItems = request.cbPayItems?
                    .Where(x => x.MustBeTransformedToBusinessCase())
                        .Select((payItem, index) => Create(bonposFromChargeItems.Count() + index, payItem, request, response, zNumber, dailyClosingMoment))
                            ?? Enumerable.Empty<Bonpos>();
                // Concat is lazy too, so every enumeration of the returned sequence rebuilds fresh
                // Bonpos objects.
                bonposList = bonposFromChargeItems.Concat(bonposFromPayItems);
            }
            else 
            {
                // A null list makes the comparison false, so it lands in the empty-list branch.
                if(request.cbChargeItems?.Count() > 0)
                {
                    // The projection is materialized so the GV_TYP override below applies to the
                    // same objects that are returned.
                    var bonposFromChargeItems = request.cbChargeItems?
                    .Select((chargeItem, index) => Create(index, chargeItem, request, response, zNumber, dailyClosingMoment)).ToList();
                    bonposFromChargeItems.ForEach(x => x.GV_TYP = "Umsatz");
                    bonposList = bonposFromChargeItems;
                }
                else
                {
                    bonposList = new List<Bonpos>();
                }
            }
                 
            return bonposList;
        }

        /// <summary>
        /// Builds a row from one charge item. ART_NR falls back to the position text when there is
        /// no product number. WARENGR_ID prefers the case data's ProductGroupId, otherwise the
        /// CRC32 hash of ProductGroup as an invariant string. MENGE is made negative when either
        /// quantity or amount is negative.
        /// </summary>
        private Bonpos Create(int position, ChargeItem chargeItem, ReceiptRequest request, ReceiptResponse response, long zNumber, DateTime dailyClosingMoment)
        {
            var data = SerializationHelper.GetChargeItemCaseData(chargeItem);
            var bonpos = new Bonpos
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                BON_ID = response.ftReceiptIdentification,
                POS_ZEILE = position.ToString(CultureInfo.InvariantCulture),
                GUTSCHEIN_NR = data?.VoucherNr,
                ARTIKELTEXT = chargeItem.Description,
                POS_TERMINAL_ID = null,
                GV_TYP = chargeItem.GetBusinessCaseType(_logger),
                GV_NAME = string.Empty,
                P_STORNO = CalculationHelper.IsPositionCancellation(chargeItem.ftChargeItemCase),
                INHAUS = chargeItem.IsInHouseConsumption(),
                AGENTUR_ID = AgencyIdProvider.GetIdByGuid(data?.AgencyId),
                ART_NR = string.IsNullOrEmpty(chargeItem.ProductNumber) ? position.ToString(CultureInfo.InvariantCulture) : chargeItem.ProductNumber,
                GTIN = chargeItem.ProductBarcode,
                WARENGR_ID = data?.ProductGroupId ?? _crc32.ComputeHash(chargeItem.ProductGroup)?.ToString(CultureInfo.InvariantCulture),
                WARENGR = chargeItem.ProductGroup,
                MENGE = ReviseQuantityWhenNegative(chargeItem.Quantity, chargeItem.Amount),
                FAKTOR = chargeItem.UnitQuantity,
                EINHEIT = chargeItem.Unit,
                STK_BR = GetPricePerUnit(chargeItem)
            };
            return bonpos;
        }

        /// <summary>
        /// Builds a row from one transformed pay item. INHAUS is always true, and GTIN, FAKTOR and
        /// EINHEIT are left null. STK_BR is the absolute amount, and the sign of MENGE follows the
        /// quantity and the result of InverseAmount.
        /// </summary>
        private Bonpos Create(int position, PayItem payItem, ReceiptRequest request, ReceiptResponse response, long zNumber, DateTime dailyClosingMoment)
        {
            var data = SerializationHelper.GetPayItemCaseData(payItem);
            var bonpos = new Bonpos
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                BON_ID = response.ftReceiptIdentification,
                POS_ZEILE = position.ToString(CultureInfo.InvariantCulture),
                GUTSCHEIN_NR = data?.VoucherNr,
                ARTIKELTEXT = payItem.Description,
                POS_TERMINAL_ID = null,
                GV_TYP = payItem.GetBusinessCaseType(request),
                GV_NAME = string.Empty,
                P_STORNO = CalculationHelper.IsPositionCancellation(payItem.ftPayItemCase),
                INHAUS = true,
                AGENTUR_ID = AgencyIdProvider.GetIdByGuid(data?.AgencyId),
                ART_NR = payItem.MoneyNumber,
                GTIN = null,
                WARENGR_ID = data?.MoneyGroupId ?? _crc32.ComputeHash(payItem.MoneyGroup)?.ToString(CultureInfo.InvariantCulture),
                WARENGR = payItem.MoneyGroup,
                MENGE = ReviseQuantityWhenNegative(payItem.Quantity, payItem.InverseAmount()),
                FAKTOR = null,
                EINHEIT = null,
                STK_BR = Math.Abs(payItem.Amount),
            };
            return bonpos;
        }

        /// <summary>
        /// An explicit unit price is used as an absolute value. Otherwise the price is |Amount| /
        /// |Quantity|, so amount -10 with quantity 4 gives 2.5. A zero quantity returns |Amount|
        /// instead of dividing by zero.
        /// </summary>
        private static decimal GetPricePerUnit(ChargeItem chargeItem)
        {
            if (chargeItem.UnitPrice.HasValue)
            {
                return Math.Abs(chargeItem.UnitPrice.Value);
            }

            return chargeItem.Quantity == 0 ? Math.Abs(chargeItem.Amount) : Math.Abs(chargeItem.Amount) / Math.Abs(chargeItem.Quantity);
        }

        /// <summary>
        /// The quantity is negative when either input is negative and positive otherwise. For
        /// example, (2, -5) and (-2, 5) both give -2, while (2, 5) gives 2.
        /// </summary>
        internal static decimal ReviseQuantityWhenNegative(decimal quantity, decimal amount) => quantity < 0 || amount < 0 ? -Math.Abs(quantity) : Math.Abs(quantity);
    }
}
