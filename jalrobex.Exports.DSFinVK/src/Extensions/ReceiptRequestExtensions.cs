/*
 * Classifies a ReceiptRequest by its ftReceiptCase: the lowest 16 bits pick a case, which
 * GetBonType maps to a BonTypes text and GetTseProcessType to a ProcessTypes text, in several
 * cases also depending on whether charge or pay items exist. IsReceiptProcessType builds on
 * GetTseProcessType, and GetReceiptActionStartMoment finds the earliest moment across the
 * request's items and the receipt itself. The methods only read the request and change nothing.
 */
using System;
using System.Linq;
using jalrobex.ifPOS.v1;

namespace jalrobex.Exports.DSFinVK.Extensions
{
    public static class ReceiptRequestExtensions
    {
        /// <summary>
        /// Checks the training flag first, so it overrides the case: 0x20001 gives the training
        /// text, while 0x10001 masks to 0x0001 and gives Receipt.
        /// </summary>
        public static string GetBonType(this ReceiptRequest request)
        {
            if ((request.ftReceiptCase & 0x20000L) == 0x20000L)
            {
                return Constants.DSFinVKConstants.BonTypes.OtherActionTraining;
            }

            // Only the low 16 bits choose the case, so higher bits other than the training flag do
            // not change the result.
            switch (request.ftReceiptCase & 0xFFFF)
            {
                case 0x0000:
                case 0x0001:
                    return Constants.DSFinVKConstants.BonTypes.Receipt;

                case 0x0002:
                case 0x0003:
                case 0x0004:
                case 0x0005:
                case 0x0006:
                case 0x0007:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionElse;

                case 0x0008:
                    // An order only when at least one charge item exists; a null or empty list
                    // gives the other-action text.
                    return (request.cbChargeItems?.Count() ?? 0) > 0 ?
                        Constants.DSFinVKConstants.BonTypes.OtherActionOrder : Constants.DSFinVKConstants.BonTypes.OtherActionElse;

                case 0x0009:
                    // Any pay item makes this a Receipt; a null or empty pay item list makes it an
                    // order.
                    return (request.cbPayItems?.Count() ?? 0) > 0 ? Constants.DSFinVKConstants.BonTypes.Receipt : Constants.DSFinVKConstants.BonTypes.OtherActionOrder;

                case 0x000a:
                    return (request.cbPayItems?.Count() ?? 0) > 0 ? Constants.DSFinVKConstants.BonTypes.Receipt : Constants.DSFinVKConstants.BonTypes.OtherActionOrder;

                case 0x000b:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionFailed;

                case 0x000c:
                    return Constants.DSFinVKConstants.BonTypes.Receipt;

                case 0x000d:
                    return Constants.DSFinVKConstants.BonTypes.Receipt;

                case 0x000e:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionInvoice;

                case 0x000f:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionTransfer;

                case 0x0010:
                    // As for 0x0009: with any pay item this is a Receipt, without pay items only
                    // an order.
                    return request.cbPayItems != null && request.cbPayItems.Any() ?
                        Constants.DSFinVKConstants.BonTypes.Receipt : Constants.DSFinVKConstants.BonTypes.OtherActionOrder;

                case 0x0011:
                    return Constants.DSFinVKConstants.BonTypes.Receipt;

                case 0x0012:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionConsumption;

                case 0x0013:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionElse;

                case 0x0014:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionElse;

                case 0x0015:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionElse;

                case 0x0016:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionVoided;

                case 0x0017:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionElse;

                case 0x0018:
                    return Constants.DSFinVKConstants.BonTypes.OtherActionElse;
                
                // Cases beyond 0x0018, such as 0x0019, count as plain receipts.
                default:
                    return Constants.DSFinVKConstants.BonTypes.Receipt;
            }
        }

        /// <summary>
        /// Unlike GetBonType this ignores the training flag and looks only at the low 16 bits, so a
        /// training request with case 0x0001 still yields Kassenbeleg-V1.
        /// </summary>
        public static string GetTseProcessType(this ReceiptRequest request)
        {
            switch (request.ftReceiptCase & 0xFFFF)
            {
                case 0x0000:
                case 0x0001:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x0002:
                case 0x0003:
                case 0x0004:
                case 0x0005:
                case 0x0006:
                case 0x0007:
                    return Constants.DSFinVKConstants.ProcessTypes.SonstigerVorgang;

                case 0x0008:
                    // Cases 0x0008 to 0x000a return the empty process type, so
                    // IsReceiptProcessType is false for them.
                    return Constants.DSFinVKConstants.ProcessTypes.Empty;

                case 0x0009:
                    return Constants.DSFinVKConstants.ProcessTypes.Empty;

                case 0x000a:
                    return Constants.DSFinVKConstants.ProcessTypes.Empty;

                case 0x000b:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x000c:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x000d:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x000e:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x000f:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x0010:
                    // Same pay item test as GetBonType's case 0x0010, here choosing between the
                    // receipt and order process types.
                    return (request.cbPayItems != null && request.cbPayItems.Any()) ?
                        Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1 : Constants.DSFinVKConstants.ProcessTypes.BestellungV1;

                case 0x0011:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x0012:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x0013:
                    // Needs at least one charge item and at least one pay item; either list null
                    // or empty gives the other-process text.
                    return (request.cbChargeItems != null && request.cbChargeItems.Any() && request.cbPayItems != null && request.cbPayItems.Any()) ?
                        Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1 : Constants.DSFinVKConstants.ProcessTypes.SonstigerVorgang;

                case 0x0014:
                    return Constants.DSFinVKConstants.ProcessTypes.SonstigerVorgang;

                case 0x0015:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x0016:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;

                case 0x0017:
                    return Constants.DSFinVKConstants.ProcessTypes.SonstigerVorgang;

                case 0x0018:
                    return Constants.DSFinVKConstants.ProcessTypes.SonstigerVorgang;
                
                default:
                    return Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;
            }
        }

        /// <summary>
        /// True only when GetTseProcessType yields Kassenbeleg-V1, so it follows every case rule
        /// there, including the item checks for 0x0010 and 0x0013.
        /// </summary>
        public static bool IsReceiptProcessType(this ReceiptRequest request)
        {
            return request.GetTseProcessType() == Constants.DSFinVKConstants.ProcessTypes.KassenbelegV1;
        }

        /// <summary>
        /// Takes the minimum of three values: the earliest charge item moment, the earliest pay
        /// item moment and cbReceiptMoment. A null or empty list and each null item moment become
        /// the current UTC time, which keeps them from winning as long as the other moments are
        /// earlier. Example: charge moments 10:00 and null, no pay items, receipt moment 10:05
        /// gives min(10:00, now, 10:05) = 10:00 when now is later.
        /// </summary>
        public static DateTime GetReceiptActionStartMoment(this ReceiptRequest request)
        {
            DateTime GetMinDateTime(System.Collections.Generic.IEnumerable<DateTime?> dts)
            {
                if (dts != null && dts.Any())
                {
                    return dts.Select(x => x ?? DateTime.UtcNow).Min();
                }
                return DateTime.UtcNow;
            }

            return new[] { GetMinDateTime(request.cbChargeItems?.Select(x => x.Moment)),
                GetMinDateTime(request.cbPayItems?.Select(x => x.Moment)),
                request.cbReceiptMoment }.Min();
        }
    }
}
