/*
 * Builds the optional area-assignment row for one receipt in a daily closing. It copies the
 * cashbox id, closing moment, Z number and receipt id from the inputs. The area value comes from
 * the first non-empty of three sources, so each receipt yields zero or one row.
 */
using System.Collections.Generic;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonkopfAbrKreisFactory
    {
        private readonly DSFinVKParameters _parameters;

        public BonkopfAbrKreisFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// This runs lazily as an iterator, so nothing executes until the result is enumerated,
        /// including the property reads on kassenbeleg. The previous receipt reference wins over
        /// cbArea, and cbArea wins over the queue item's receipt reference. If all three are null
        /// or empty, the sequence is empty. For example, a request with no previous reference and
        /// cbArea "5" yields one row with ABRECHNUNGSKREIS "5", even when the queue item has a
        /// reference.
        /// </summary>
        public IEnumerable<BonkopfAbrKreis> Create(ReceiptEntry kassenbeleg, long zNumber, System.DateTime dailyClosingMoment)
        {
            var request = kassenbeleg.ReceiptRequest;
            var response = kassenbeleg.ReceiptResponse;

            if (!string.IsNullOrEmpty(request.cbPreviousReceiptReference))
            {
                yield return new BonkopfAbrKreis()
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                    ABRECHNUNGSKREIS = request.cbPreviousReceiptReference
                };
            }
            else if (!string.IsNullOrEmpty(request.cbArea))
            {
                yield return new BonkopfAbrKreis()
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                    ABRECHNUNGSKREIS = request.cbArea
                };
            }
            else if (!string.IsNullOrEmpty(kassenbeleg.QueueItem.cbReceiptReference))
            {
                yield return new BonkopfAbrKreis()
                {
                    Z_KASSE_ID = _parameters.CashboxIdentification,
                    Z_ERSTELLUNG = dailyClosingMoment,
                    Z_NR = zNumber,
                    BON_ID = response.ftReceiptIdentification,
                    ABRECHNUNGSKREIS = kassenbeleg.QueueItem.cbReceiptReference
                };
            }
        }
    }
}
