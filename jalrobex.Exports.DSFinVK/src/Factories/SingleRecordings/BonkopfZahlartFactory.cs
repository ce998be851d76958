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

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonkopfZahlartFactory
    {
        private readonly DSFinVKParameters _parameters;

        public BonkopfZahlartFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        public IEnumerable<BonkopfZahlart> Create(ReceiptEntry kassenbeleg, long zNumber, DateTime dailyClosingMoment)
        {
            var request = kassenbeleg.ReceiptRequest;
            var response = kassenbeleg.ReceiptResponse;
            if (request.IsReceiptProcessType())
            {
                var groupedByPayItemType = from x in request.cbPayItems ?? Enumerable.Empty<PayItem>()
                                           where x != null && !x.MustBeTransformedToBusinessCase()
                                           let data = SerializationHelper.GetPayItemCaseData(x)
                                           let type = x.GetPaymentType()
                                           select new
                                           {
                                               x,
                                               data,
                                               type
                                           } into x
                                           group x by new
                                           {
                                               PaymentType = x.type,
                                               PaymentName = x.data?.ItemCaseName ?? x.x.Description,
                                               CurrencyCode = x.data?.CurrencyCode
                                           } into x
                                           where x.Key.PaymentType != null
                                           select x;

                foreach (var payItem in groupedByPayItemType)
                {
                    var baseCurrencyAmount = !String.IsNullOrEmpty(payItem.Key.CurrencyCode) ? payItem.Sum(x => x.data != null && x.data.BaseCurrencyAmount.HasValue ? CalculationHelper.GetAmount(x.x.ftPayItemCase, x.x.Quantity, x.data.BaseCurrencyAmount.Value) : 0) :
                        payItem.Sum(x => CalculationHelper.GetAmount(x.x.ftPayItemCase, x.x.Quantity, x.x.Amount));
                    var foreignCurrencyAmount = payItem.Sum(x => x.data != null && x.data.ForeignCurrencyAmount.HasValue ? CalculationHelper.GetAmount(x.x.ftPayItemCase, x.x.Quantity, x.data.ForeignCurrencyAmount.Value) : 0);

                    yield return new BonkopfZahlart
                    {
                        Z_KASSE_ID = _parameters.CashboxIdentification,
                        Z_ERSTELLUNG = dailyClosingMoment,
                        Z_NR = zNumber,
                        BON_ID = response.ftReceiptIdentification,
                        ZAHLART_TYP = payItem.Key.PaymentType,
                        ZAHLART_NAME = payItem.Key.PaymentName,
                        ZAHLWAEH_CODE = payItem.Key.CurrencyCode,
                        BASISWAEH_BETRAG = baseCurrencyAmount != 0 ? baseCurrencyAmount : null,
                        ZAHLWAEH_BETRAG = foreignCurrencyAmount != 0 ? foreignCurrencyAmount : null,
                    };
                }
            }
            else
            {
                yield return new BonkopfZahlart
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                    ZAHLART_TYP = "Keine",
                    BASISWAEH_BETRAG = 0
                };
            }
        }
    }
}
