/*
 * Builds BonposZusatzinfo rows from the sub items stored in each charge item's case data, and only
 * for receipt-process requests; other requests yield none. Every row takes the position of its
 * parent charge item, so several rows can share one POS_ZEILE. A sub item's VAT key and VAT amount
 * use the parent's VAT rate and the parent's moment, falling back to the receipt moment. The
 * product group id is chosen through a fallback chain that ends in CRC32 hashes of group names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;
using jalrobex.ifPOS.v1;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonposZusatzinfoFactory
    {
        private readonly ILogger _logger;
        private readonly DSFinVKParameters _parameters;
        /// <summary>
        /// A single CRC32 instance lives as long as the factory and is reused for every group-id
        /// hash.
        /// </summary>
        private readonly CRC32 _crc32;

        public BonposZusatzinfoFactory(DSFinVKParameters parameters, ILogger logger)
        {
            _parameters = parameters;
            _crc32 = new CRC32();
            _logger = logger;
        }



        public IEnumerable<BonposZusatzinfo> Create(ReceiptEntry receiptEntry, long zNumber, DateTime dailyClosingMoment)
        {
            var request = receiptEntry.ReceiptRequest;
            var response = receiptEntry.ReceiptResponse;

            if (request.IsReceiptProcessType())
            {
                // SelectMany flattens the rows of all charge items into one sequence. The index is
                // the charge item's position, matching the POS_ZEILE of the BonposUst rows, and a
                // null cbChargeItems list gives an empty sequence.
                return request.cbChargeItems?.SelectMany((chargeItem, index) => Create(index, chargeItem, response, request.cbReceiptMoment, zNumber, dailyClosingMoment))
                    ?? Enumerable.Empty<BonposZusatzinfo>();
            }
            else
                return Enumerable.Empty<BonposZusatzinfo>();
        }

        private IEnumerable<BonposZusatzinfo> Create(int position, ChargeItem chargeItem, ReceiptResponse response, DateTime cbReceiptMoment, long zNumber, DateTime dailyClosingMoment)
        {
            // Null charge items, and charge items without case data, contribute no rows.
            if (string.IsNullOrEmpty(chargeItem?.ftChargeItemCaseData))
            {
                yield break;
            }
            else
            {
                var chargeItemCaseData = SerializationHelper.GetChargeItemCaseData(chargeItem);
                // Case data that is null or has no SubItems yields nothing for this charge item.
                var subItems = chargeItemCaseData?.SubItems ?? Enumerable.Empty<ChargeItemCaseDataSubItem>();
                foreach(var subItem in subItems)
                {
                    var subItemAmount = CalculationHelper.GetAmount(subItem.ftSubChargeItemCase, subItem.Quantity, subItem.Amount);
                    // Same sign rule as for charge items: the size comes from CalculateVAT and the
                    // sign from the sub item's amount, so the net is amount - VAT.
                    var subItemVatAmount = Math.Abs(subItem.CalculateVAT(_logger, chargeItem.VATRate, chargeItem.Moment ?? cbReceiptMoment)) * CalculationHelper.GetSignOfAmount(subItem.ftSubChargeItemCase, subItem.Quantity, subItem.Amount);
                    // The fallback order is the sub item's ProductGroupId, then the hash of its
                    // group name, then the hash of the parent's ProductGroup. Because of ?. on
                    // each hash, a null hash result moves on to the next option.
                    var productGroupId = subItem.ProductGroup?.ProductGroupId ?? _crc32.ComputeHash(subItem.ProductGroup?.ProductGroupName)?.ToString(CultureInfo.InvariantCulture) ?? _crc32.ComputeHash(chargeItem.ProductGroup)?.ToString(CultureInfo.InvariantCulture);

                    yield return new BonposZusatzinfo
                    {
                        Z_KASSE_ID = _parameters.CashboxIdentification,
                        Z_ERSTELLUNG = dailyClosingMoment,
                        Z_NR = zNumber,
                        BON_ID = response.ftReceiptIdentification,
                        POS_ZEILE = position.ToString(CultureInfo.InvariantCulture),
                        ZI_ART_NR = subItem.ProductNumber,
                        ZI_GTIN = subItem.GTIN,
                        ZI_NAME = subItem.Description,
                        ZI_WARENGR = subItem.ProductGroup?.ProductGroupName,
                        ZI_WARENGR_ID = productGroupId,
                        ZI_MENGE = subItem.Quantity,
                        ZI_FAKTOR = subItem.UnitQuantity,
                        ZI_EINHEIT = subItem.Unit,
                        ZI_UST_SCHLUESSEL = subItem.ftSubChargeItemCase.GetVATKey(_logger, chargeItem.VATRate, chargeItem.Moment ?? cbReceiptMoment),
                        ZI_BASISPREIS_BRUTTO = subItemAmount,
                        ZI_BASISPREIS_NETTO = subItemAmount - subItemVatAmount,
                        ZI_BASISPREIS_UST = subItemVatAmount
                    };
                }
            }
        }
    }
}
