/*
 * Turns the signature items of a receipt response into TseTransaktion rows, one per TSE
 * transaction. The items are first cut into blocks, each ending at a PublicKey item. Daily-closing
 * receipts and zero receipts then get extra splitting of those blocks at ProcessType items. Only
 * blocks that contain a TransactionNumber item become rows, and the private Create parses that
 * block's items into the TSE fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Constants;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;
using jalrobex.ifPOS.v1;

namespace jalrobex.Exports.DSFinVK.Factories.SingleRecordings
{
    public class TseTransaktionFactory
    {
        private readonly DSFinVKParameters _parameters;

        public TseTransaktionFactory(DSFinVKParameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Lazy; a null or empty ftSignatures list yields nothing.
        /// </summary>
        public IEnumerable<TseTransaktion> Create(ReceiptEntry receiptEntry, long zNumber, DateTime dailyClosingMoment)
        {
            var request = receiptEntry.ReceiptRequest;
            var response = receiptEntry.ReceiptResponse;

            if (response.ftSignatures != null)
            {
                if (!response.ftSignatures.Any())
                {
                    yield break;
                }

                // Blocks without a TransactionNumber are dropped afterwards, so a block holding
                // only other signatures yields no row.
                var signatureSplittedBlocks = SplitSignatureItemsFromMultipleTransactions(request, response);
                signatureSplittedBlocks = signatureSplittedBlocks.Where(x => x.Any(si => si.ftSignatureType == (long) SignatureTypesDE.TransactionNumber));

                foreach (var signatures in signatureSplittedBlocks)
                {
                    yield return Create(signatures, response.ftReceiptIdentification, zNumber, dailyClosingMoment);
                }
            }
        }

        private IEnumerable<List<SignaturItem>> SplitSignatureItemsFromMultipleTransactions(ReceiptRequest request, ReceiptResponse response)
        {
            IEnumerable<List<SignaturItem>> signatureSplittedBlocks;
            // Daily closing: with exactly two PublicKey blocks, the first is kept and the second
            // is split again at ProcessType. For example, [X, PT, Y, PT] becomes [X, PT] and [Y,
            // PT]. Any other block count is left as split.
            if (request.IsDailyClosingReceipt())
            {
                signatureSplittedBlocks = SplitSignatureBlocks(response.ftSignatures, SignatureTypesDE.PublicKey);
                if (signatureSplittedBlocks.Count() == 2)
                {
                    signatureSplittedBlocks = new List<List<SignaturItem>> { signatureSplittedBlocks.First() }.Concat(SplitSignatureBlocks(signatureSplittedBlocks.Last(), SignatureTypesDE.ProcessType));
                }
            }
            else if (request.IsZeroReceipt())
            {
                signatureSplittedBlocks = SplitSignatureBlocks(response.ftSignatures, SignatureTypesDE.PublicKey);
                // Zero receipt: if the last block holds more than one ProcessType item, only its
                // part up to and including the first ProcessType survives, so [A, PT, B, PT]
                // becomes [A, PT]. Last() is safe here because ftSignatures was checked to be
                // non-empty.
                if (signatureSplittedBlocks.Last().Count(x => x.ftSignatureType == (long) SignatureTypesDE.ProcessType) > 1)
                {
                    var lastSplitBlock = SplitSignatureBlocks(signatureSplittedBlocks.Last().ToArray(), SignatureTypesDE.ProcessType).First();
                    signatureSplittedBlocks = signatureSplittedBlocks.Take(signatureSplittedBlocks.Count() - 1).Concat(new List<List<SignaturItem>> { lastSplitBlock });
                }
            }
            else
            {
                signatureSplittedBlocks = SplitSignatureBlocks(response.ftSignatures, SignatureTypesDE.PublicKey);
            }

            return signatureSplittedBlocks;
        }

        /// <summary>
        /// PublicKey is optional, so a null value is passed to TseIdProvider.
        /// </summary>
        private TseTransaktion Create(IEnumerable<SignaturItem> signatures, string ftReceiptIdentification, long zNumber, DateTime dailyClosingMoment)
        {
            var publicKey = signatures.FirstOrDefault(x => x.ftSignatureType == (long) SignatureTypesDE.PublicKey)?.Data;
            // Single throws when the transaction number, start time, log time, signature counter
            // or signature is missing or repeated. ProcessType takes the first match, and
            // ProcessData defaults to an empty string. Both timestamps must match the exact
            // millisecond format with a trailing Z and are adjusted to UTC; any other format
            // throws.
            return new TseTransaktion
            {
                Z_KASSE_ID = _parameters.CashboxIdentification,
                Z_ERSTELLUNG = dailyClosingMoment,
                Z_NR = zNumber,
                BON_ID = ftReceiptIdentification,
                TSE_ID = TseIdProvider.GetIdByPublicKey(publicKey),
                TSE_TANR = long.Parse(signatures.Single(x => x.ftSignatureType == (long) SignatureTypesDE.TransactionNumber).Data),
                TSE_TA_START = DateTime.ParseExact(signatures.Single(x => x.ftSignatureType == (long) SignatureTypesDE.StartTime).Data, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                TSE_TA_ENDE = DateTime.ParseExact(signatures.Single(x => x.ftSignatureType == (long) SignatureTypesDE.LogTime).Data, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                TSE_TA_VORGANGSART = signatures.First(x => x.ftSignatureType == (long) SignatureTypesDE.ProcessType).Data,
                TSE_TA_SIGZ = long.Parse(signatures.Single(x => x.ftSignatureType == (long) SignatureTypesDE.SignatureCounter).Data),
                TSE_TA_SIG = signatures.Single(x => x.ftSignatureType == (long) SignatureTypesDE.Signature).Data,
                TSE_VORGANGSDATEN = signatures.SingleOrDefault(x => x.ftSignatureType == (long) SignatureTypesDE.ProcessData)?.Data ?? ""
            };
        }

        /// <summary>
        /// Cuts the sequence into consecutive blocks, each ending with and including an item of the
        /// splitAt type, while items after the last match form a final block. For example, [A, PK,
        /// B, C, PK] gives [A, PK] and [B, C, PK].
        /// </summary>
        private IEnumerable<List<SignaturItem>> SplitSignatureBlocks(IEnumerable<SignaturItem> ftSignatures, SignatureTypesDE splitAt)
        {
            // Starts with one empty block so that the first item has a list to join.
            var splitSignatureItems = new List<List<SignaturItem>> { new List<SignaturItem>() };
            foreach (var signatureItem in ftSignatures)
            {
                splitSignatureItems.Last().Add(signatureItem);
                if (signatureItem.ftSignatureType == (long) splitAt)
                {
                    splitSignatureItems.Add(new List<SignaturItem>());
                }
            }

            // Removes the empty block left open after a trailing match, as well as the initial one
            // when there is no input.
            return splitSignatureItems.Where(x => x.Any());
        }
    }
}
