using System.Collections.Generic;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonkopfAbrKreisFactory
    {
        private readonly DSFinVKParameters _paramaters;

        public BonkopfAbrKreisFactory(DSFinVKParameters parameters)
        {
            _paramaters = parameters;
        }

        public IEnumerable<BonkopfAbrKreis> Create(ReceiptEntry kassenbeleg, long zNumber, System.DateTime dailyClosingMoment)
        {
            var requestV0 = kassenbeleg.ReceiptRequest;
            var responseV0 = kassenbeleg.ReceiptResponse;

            if (!string.IsNullOrEmpty(requestV0.cbPreviousReceiptReference))
            {
                yield return new BonkopfAbrKreis()
                {
                    Z_KASSE_ID = _paramaters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = responseV0.ftReceiptIdentification,
                    ABRECHNUNGSKREIS = requestV0.cbPreviousReceiptReference
                };
            }
            else if (!string.IsNullOrEmpty(requestV0.cbArea))
            {
                yield return new BonkopfAbrKreis()
                {
                    Z_KASSE_ID = _paramaters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = responseV0.ftReceiptIdentification,
                    ABRECHNUNGSKREIS = requestV0.cbArea
                };
            }
            else if (!string.IsNullOrEmpty(kassenbeleg.QueueItem.cbReceiptReference))
            {
                yield return new BonkopfAbrKreis()
                {
                    Z_KASSE_ID = _paramaters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = responseV0.ftReceiptIdentification,
                    ABRECHNUNGSKREIS = kassenbeleg.QueueItem.cbReceiptReference
                };
            }
        }
    }
}
