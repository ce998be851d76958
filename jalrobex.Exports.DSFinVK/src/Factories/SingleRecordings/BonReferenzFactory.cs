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

        public IEnumerable<BonReferenz> Create(List<ReceiptReferencesGroupedData> receiptReferences)
        {
            foreach (var receiptEntry in receiptReferences)
            {
                if(string.IsNullOrEmpty(receiptEntry.SourceReceiptIdentification))
                {
                    continue;
                }
                else if (!string.IsNullOrEmpty(receiptEntry.TargetReceiptCaseData) && receiptEntry.SourceQueueItemId == null)
                {
                    ReceiptCaseData receiptCaseData;
                    try
                    {
                        receiptCaseData = JsonConvert.DeserializeObject<ReceiptCaseData>(receiptEntry.TargetReceiptCaseData);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    var referenz = createBonReferenz(receiptEntry);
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
                    var referenz = createBonReferenz(receiptEntry);
                    referenz.REF_TYP = "Transaktion";
                    referenz.REF_DATUM = receiptEntry.SourceZMoment;
                    referenz.REF_Z_KASSE_ID = _parameters.CashboxIdentification;
                    referenz.REF_BON_ID = receiptEntry.SourceReceiptIdentification;
                    if(receiptEntry.SourceZNumber != null)
                        referenz.REF_Z_NR = receiptEntry.SourceZNumber.Value;
                    yield return referenz;
                }

            }
        }

        private BonReferenz createBonReferenz(ReceiptReferencesGroupedData receiptEntry)
        {
            var bonReferenz = new BonReferenz
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                BON_ID = receiptEntry.TargetReceiptIdentification,
                POS_ZEILE = null
            };
            if (receiptEntry.TargetZMoment != null && receiptEntry.TargetZNumber != null)
            {
                bonReferenz.Z_ERSTELLUNG = receiptEntry.TargetZMoment.Value;
                bonReferenz.Z_NR = receiptEntry.TargetZNumber.Value;
            }

            return bonReferenz;
        }
    }
}
