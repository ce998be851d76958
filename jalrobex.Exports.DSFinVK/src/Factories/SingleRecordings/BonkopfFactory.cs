/*
 * Maps one receipt entry to a receipt-header row for a daily closing. Entries of the receipt
 * process type get a full row with customer fields, void flag and gross total. Other entries get a
 * reduced row only when IncludeOrders is set, and null otherwise. Both rows use the same fallbacks
 * for name, start, end and operator, drawn from signatures, serialized case data and request
 * fields.
 */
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
            var request = kassenbeleg.ReceiptRequest;
            var response = kassenbeleg.ReceiptResponse;
            var customer = SerializationHelper.GetCustomer(request);
            
            // The receipt number is the identification's part before the first '#', minus its
            // first two characters, read as hex: "ft1A#..." gives "1A", which is 26. A first
            // segment shorter than two characters, or one containing non-hex characters, makes
            // this throw.
            var bonNr = long.Parse(response.ftReceiptIdentification.Split('#')[0].Substring(2), NumberStyles.HexNumber);
            var receiptCaseData = SerializationHelper.GetReceiptCaseData(request);

            if (request.IsReceiptProcessType())
            {
                // The gross total sums all non-null charge items and the non-null pay items that
                // MustBeTransformedToBusinessCase selects; pay items are first passed through
                // InverseAmountOnPayitemReceivable. A null list adds zero, so a receipt with no
                // items totals 0.
                var umsBrutto = (request.cbChargeItems != null ? request.cbChargeItems.Where(x => x != null).Sum(x => CalculationHelper.GetAmount(x.ftChargeItemCase, x.Quantity, x.Amount)) : decimal.Zero) + (request.cbPayItems != null ? request.cbPayItems.Where(pi => pi != null && pi.MustBeTransformedToBusinessCase()).Sum(x => CalculationHelper.InverseAmountOnPayitemReceivable(CalculationHelper.GetAmount(x.ftPayItemCase, x.Quantity, x.Amount))) : decimal.Zero);
                // BEDIENER_ID falls back from the case-data user id to cbUser and then to a fixed
                // placeholder, so it is never null. BON_START and BON_ENDE prefer signature times
                // over request times.
                return new Bonkopf
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                    BON_NR = bonNr,
                    BON_TYP = request.GetBonType(),
                    BON_NAME = receiptCaseData?.ReceiptName ?? GetDefaultNameIfAVSonstige(kassenbeleg.ReceiptRequest),
                    TERMINAL_ID = null,
                    BON_STORNO = request.IsVoidReceipt(),
                    BON_START = response.GetDateTimeFromSignature(SignatureTypesDE.VorgangsBeginn) ?? request.GetReceiptActionStartMoment(),
                    BON_ENDE = response.GetDateTimeFromSignature(SignatureTypesDE.LogTime) ?? request.cbReceiptMoment,
                    BEDIENER_ID = receiptCaseData?.UserId ?? request.cbUser ?? "Nicht angegeben",
                    BEDIENER_NAME = request.cbUser,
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

            // The reduced header leaves the customer fields, void flag, terminal and total unset.
            if(_parameters.IncludeOrders)
            {
                return new Bonkopf
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                    BON_NR = bonNr,
                    BON_NAME = receiptCaseData?.ReceiptName ?? GetDefaultNameIfAVSonstige(kassenbeleg.ReceiptRequest),
                    BON_TYP = request.GetBonType(),
                    BON_START = response.GetDateTimeFromSignature(SignatureTypesDE.VorgangsBeginn) ?? request.GetReceiptActionStartMoment(),
                    BON_ENDE = response.GetDateTimeFromSignature(SignatureTypesDE.LogTime) ?? request.cbReceiptMoment,
                    BEDIENER_ID = receiptCaseData?.UserId ?? request.cbUser ?? "Nicht angegeben",
                    BON_NOTIZ = receiptCaseData?.ReceiptNote
                };
            }

            // Callers must handle null here, which means the entry produces no header row.
            return null;
        }

        /// <summary>
        /// Supplies a name only for bon type "AVSonstige", using the request description. It serves
        /// as the fallback when case data has no receipt name.
        /// </summary>
        private string GetDefaultNameIfAVSonstige(ifPOS.v1.ReceiptRequest request)
        {
            return request.GetBonType() == "AVSonstige" ? request.GetDescription() : null;
        }
    }
}
