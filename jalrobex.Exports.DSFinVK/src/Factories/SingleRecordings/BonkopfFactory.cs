using System;
using System.Globalization;
using System.Linq;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Constants;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonkopfFactory
    {
        private readonly DSFinVKParameters _parameters;

        public BonkopfFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        public Bonkopf Create(ReceiptEntry kassenbeleg, long zNumber, System.DateTime dailyClosingMoment)
        {
            var requestV0 = kassenbeleg.ReceiptRequest;
            var responseV0 = kassenbeleg.ReceiptResponse;
            var customer = SerializationHelper.GetCustomer(requestV0);
            
            var bonNr = long.Parse(responseV0.ftReceiptIdentification.Split('#')[0].Substring(2), NumberStyles.HexNumber);
            var receiptCaseData = SerializationHelper.GetReceiptCaseData(requestV0);

            if (requestV0.IsReceiptProcessType())
            {
                var umsBrutto = (requestV0.cbChargeItems != null ? requestV0.cbChargeItems.Where(x => x != null).Sum(x => CalculationHelper.GetAmount(x.ftChargeItemCase, x.Quantity, x.Amount)) : System.Decimal.Zero) + (requestV0.cbPayItems != null ? requestV0.cbPayItems.Where(pi => pi != null && pi.MustBeTransformedToBusinessCase()).Select(pi => pi).Sum(x => CalculationHelper.InverseAmountOnPayitemReceivable(CalculationHelper.GetAmount(x.ftPayItemCase, x.Quantity, x.Amount))) : System.Decimal.Zero);
                return new Bonkopf
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = responseV0.ftReceiptIdentification,
                    BON_NR = bonNr,
                    BON_TYP = requestV0.GetBonType(),
                    BON_NAME = receiptCaseData?.ReceiptName ?? GetDefaultNameIfAVSonstige(kassenbeleg.ReceiptRequest),
                    TERMINAL_ID = null,
                    BON_STORNO = requestV0.IsVoidReceipt(),
                    BON_START = responseV0.GetDateTimeFromSignature(SignatureTypesDE.VorgangsBeginn) ?? requestV0.GetReceiptActionStartMoment(),
                    BON_ENDE = responseV0.GetDateTimeFromSignature(SignatureTypesDE.LogTime) ?? requestV0.cbReceiptMoment,
                    BEDIENER_ID = receiptCaseData?.UserId ?? requestV0.cbUser ?? "Nicht angegeben",
                    BEDIENER_NAME = requestV0.cbUser,
                    KUNDE_NAME =  customer?.CustomerName,
                    KUNDE_ID = customer?.CustomerId,
                    KUNDE_TYP = customer?.CustomerType,
                    KUNDE_STRASSE = customer?.CustomerStreet,
                    KUNDE_PLZ = customer?.CustomerZip,
                    KUNDE_ORT = customer?.CustomerCity,
                    KUNDE_LAND = Conversion.From2DigitsTo3DigitsCountryCode(customer?.CustomerCountry),
                    KUNDE_USTID = customer?.CustomerVATId,
                    BON_NOTIZ = receiptCaseData?.ReceiptNote,
                    UMS_BRUTTO = umsBrutto
                };
            }

            if(_parameters.IncludeOrders)
            {
                return new Bonkopf
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = responseV0.ftReceiptIdentification,
                    BON_NR = bonNr,
                    BON_NAME = receiptCaseData?.ReceiptName ?? GetDefaultNameIfAVSonstige(kassenbeleg.ReceiptRequest),
                    BON_TYP = requestV0.GetBonType(),
                    BON_START = responseV0.GetDateTimeFromSignature(SignatureTypesDE.VorgangsBeginn) ?? requestV0.GetReceiptActionStartMoment(),
                    BON_ENDE = responseV0.GetDateTimeFromSignature(SignatureTypesDE.LogTime) ?? requestV0.cbReceiptMoment,
                    BEDIENER_ID = receiptCaseData?.UserId ?? requestV0.cbUser ?? "Nicht angegeben",
                    BON_NOTIZ = receiptCaseData?.ReceiptNote
                };
            }

            return null;
        }

        private string GetDefaultNameIfAVSonstige(ifPOS.v1.ReceiptRequest request)
        {
            return request.GetBonType() == "AVSonstige" ? request.GetDescription() : null;
        }
    }
}
