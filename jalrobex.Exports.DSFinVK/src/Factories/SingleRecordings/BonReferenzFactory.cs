/*
 * Turns grouped receipt-reference rows into BonReferenz records, yielding at most one per row and
 * skipping rows that have no source receipt identification. Create picks one of two fillings for
 * each row. When the row carries target case data and has no source queue item, the reference
 * fields come from that data parsed as JSON. Otherwise the row describes a transaction on this
 * cashbox, built from the source columns. CreateBonReferenz builds the part both cases share: the
 * cashbox, the target receipt id and, when known, the target daily closing.
 */
using System;
using System.Collections.Generic;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;
using jalrobex.ifPOS.v1;
using Newtonsoft.Json;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class BonReferenzFactory
    {
        private readonly DSFinVKParameters _parameters;

        public BonReferenzFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Lazy through yield, so nothing is read until the result is enumerated, and a null list
        /// only throws at that point.
        /// </summary>
        public IEnumerable<BonReferenz> Create(List<ReceiptReferencesGroupedData> receiptReferences)
        {
            foreach (var receiptReference in receiptReferences)
            {
                // Rows without a source receipt identification produce no reference at all.
                if(string.IsNullOrEmpty(receiptReference.SourceReceiptIdentification))
                {
                    continue;
                }
                else if (!string.IsNullOrEmpty(receiptReference.TargetReceiptCaseData) && receiptReference.SourceQueueItemId == null)
                {
                    // External case: the referenced receipt is described by the JSON in
                    // TargetReceiptCaseData rather than by the source columns.
                    ReceiptCaseData receiptCaseData;
                    try
                    {
                        receiptCaseData = JsonConvert.DeserializeObject<ReceiptCaseData>(receiptReference.TargetReceiptCaseData);
                    }
                    catch (Exception)
                    {
                        // A row whose JSON fails to deserialize is dropped silently and does not
                        // stop the remaining rows.
                        continue;
                    }

                    var referenz = CreateBonReferenz(receiptReference);
                    referenz.REF_TYP = receiptCaseData.RefType;
                    referenz.REF_NAME = receiptCaseData.RefName;
                    referenz.REF_DATUM = receiptCaseData.RefMoment;
                    referenz.REF_Z_KASSE_ID = receiptCaseData.RefCashBoxIdentification;
                    referenz.REF_Z_NR = receiptCaseData.RefClosingNr;
                    referenz.REF_BON_ID = receiptCaseData.RefReceiptId;
                    yield return referenz;
                }
                else
                {
                    // Internal case: the referenced receipt belongs to this export's own cashbox,
                    // so REF_Z_KASSE_ID reuses CashboxIdentification and REF_BON_ID is the source
                    // receipt id.
                    var referenz = CreateBonReferenz(receiptReference);
                    referenz.REF_TYP = "Transaktion";
                    referenz.REF_DATUM = receiptReference.SourceZMoment;
                    referenz.REF_Z_KASSE_ID = _parameters.CashboxIdentification;
                    referenz.REF_BON_ID = receiptReference.SourceReceiptIdentification;
                    // Without a source closing number, REF_Z_NR keeps whatever default BonReferenz
                    // gives it.
                    if(receiptReference.SourceZNumber != null)
                        referenz.REF_Z_NR = receiptReference.SourceZNumber.Value;
                    yield return referenz;
                }

            }
        }

        /// <summary>
        /// Fills the keys of the referencing (target) receipt, which both the external and internal
        /// cases then extend with REF_ fields.
        /// </summary>
        private BonReferenz CreateBonReferenz(ReceiptReferencesGroupedData receiptReference)
        {
            var bonReferenz = new BonReferenz
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                BON_ID = receiptReference.TargetReceiptIdentification,
                POS_ZEILE = null
            };
            // Closing moment and number are set only as a pair, so if either one is missing, both
            // Z_ERSTELLUNG and Z_NR keep their defaults.
            if (receiptReference.TargetZMoment != null && receiptReference.TargetZNumber != null)
            {
                bonReferenz.Z_ERSTELLUNG = receiptReference.TargetZMoment.Value;
                bonReferenz.Z_NR = receiptReference.TargetZNumber.Value;
            }

            return bonReferenz;
        }
    }
}
