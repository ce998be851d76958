/*
 * Groups journal receipts by the daily closing that ends them. Each group gets a Z number, the
 * receipt references aimed at its receipts, and the TSE data seen so far.
 * SplitByDailyClosingReceiptAsync loads queue items, references and stored closings once, then
 * walks the journal by TimeStamp. It joins each entry to its queue item and reads its request and
 * response. Each closing is stored and recorded for every receipt in its group, so FindClosing can
 * place reference sources from earlier groups of the same run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalrobex.Exports.Common.Extensions;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.Common.Repositories;
using jalrobex.ifPOS.v1;
using jalrobex.storage.V0;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace jalrobex.Exports.Common.Helpers
{
    /// <summary>
    /// Walks the receipt journal in order and cuts it into one group per daily closing receipt.
    /// </summary>
    public class DailyClosingSplitter
    {
        /// <summary>
        /// These ftSignatureType codes mark the signatures whose Data holds the TSE sign algorithm,
        /// time format and public key; they match the values in SignatureTypesDE.
        /// </summary>
        private const long SIGN_ALGORITHM = 0x444500000000001B;
        private const long TIME_FORMAT = 0x444500000000001C;
        private const long PUBLIC_KEY = 0x444500000000001E;

        private readonly IReadOnlyReceiptJournalRepository _receiptJournalRepository;
        private readonly IReadOnlyQueueItemRepository _queueItemRepository;
        private readonly IReadOnlyReceiptReferenceRepository _receiptReferenceRepository;
        private readonly IDailyClosingRepository _dailyClosingRepository;
        private readonly ILogger _logger;
        private readonly TseData _tseData;

        public DailyClosingSplitter(IReadOnlyReceiptJournalRepository receiptJournalRepository, IReadOnlyQueueItemRepository queueItemRepository, IReadOnlyReceiptReferenceRepository receiptReferenceRepository, IDailyClosingRepository dailyClosingRepository, ILogger logger, TseData tseData)
        {
            _receiptJournalRepository = receiptJournalRepository;
            _queueItemRepository = queueItemRepository;
            _receiptReferenceRepository = receiptReferenceRepository;
            _dailyClosingRepository = dailyClosingRepository;
            _logger = logger;
            _tseData = tseData;
        }

        /// <summary>
        /// Takes the journal entries whose TimeStamp lies between from and to (both inclusive), in
        /// TimeStamp order, and yields the receipts up to and including each daily closing receipt,
        /// with the references whose target is among them, the closing's Z number (counting up
        /// from firstZNumber) and the TSE data known at that point. Receipts after the last daily
        /// closing are not yielded.
        /// </summary>
        public async IAsyncEnumerable<(List<ReceiptEntry> receiptEntries, List<ReceiptReferencesGroupedData> receiptReferences, long zNumber, TseData tseData)> SplitByDailyClosingReceiptAsync(int firstZNumber, long from, long to, bool skipDuplicatedReceipts)
        {
            // Queue items that share an id keep only the first one, so ToDictionary cannot throw
            // on duplicate keys.
            var queueItems = _queueItemRepository.GetEnumerable().GroupBy(x => x.ftQueueItemId).ToDictionary(x => x.Key, x => x.First());
            // A null reference or closing repository is treated as empty. Both are read once, so
            // closings inserted during this run never appear in knownClosings.
            var references = _receiptReferenceRepository?.GetEnumerable().ToList() ?? new List<ReceiptReferencesGroupedData>();
            var knownClosings = _dailyClosingRepository?.GetEnumerable().ToList() ?? new List<DailyClosing>();
            // Filled as groups close, this maps every receipt already yielded in this run to its
            // closing, and FindClosing checks it first.
            var closingOfQueueItem = new Dictionary<Guid, DailyClosing>();
            var metReceipts = new HashSet<string>();
            // Starts from the TSE data given to the constructor and carries forward across groups.
            var tseData = _tseData ?? new TseData();
            long zNumber = firstZNumber;
            var receiptEntries = new List<ReceiptEntry>();

            // OrderBy is stable, so entries with equal TimeStamp keep the repository's order.
            foreach (var receiptJournal in _receiptJournalRepository.GetEnumerable().Where(x => x.TimeStamp >= from && x.TimeStamp <= to).OrderBy(x => x.TimeStamp))
            {
                if (!queueItems.TryGetValue(receiptJournal.ftQueueItemId, out var queueItem))
                {
                    _logger.LogWarning($"No queue item {receiptJournal.ftQueueItemId} found for the receipt journal entry at {receiptJournal.ftReceiptMoment}; the entry is skipped.");
                    continue;
                }
                var entry = new ReceiptEntry
                {
                    QueueItem = queueItem,
                    ReceiptJournal = receiptJournal,
                    ReceiptRequest = JsonConvert.DeserializeObject<ReceiptRequest>(queueItem.request),
                    ReceiptResponse = JsonConvert.DeserializeObject<ReceiptResponse>(queueItem.response)
                };
                // HashSet.Add returns false for an identification seen earlier, so only the first
                // receipt with it is kept. With skipping off, duplicates all go through.
                if (skipDuplicatedReceipts && !metReceipts.Add(entry.ReceiptResponse.ftReceiptIdentification))
                {
                    _logger.LogWarning($"Receipt {entry.ReceiptResponse.ftReceiptIdentification} was met before; the duplicate is skipped.");
                    continue;
                }
                // Updated for every kept receipt before the closing check, so each group's TSE
                // data includes the closing receipt's own signatures.
                tseData = UpdateTseData(tseData, entry.ReceiptResponse);
                receiptEntries.Add(entry);

                if (entry.ReceiptRequest.IsDailyClosingReceipt())
                {
                    var dailyClosing = new DailyClosing { ftQueueItemId = queueItem.ftQueueItemId, ZNumber = zNumber, DailyClosingMoment = queueItem.cbReceiptMoment };
                    // Points every receipt of the group, the closing itself included, at this
                    // closing.
                    receiptEntries.ForEach(x => closingOfQueueItem[x.QueueItem.ftQueueItemId] = dailyClosing);
                    // Stored by queue item id. This run resolves its own closings through
                    // closingOfQueueItem, not through the repository.
                    _dailyClosingRepository?.InsertOrUpdate(dailyClosing);

                    var receiptReferences = GetReferences(receiptEntries, references, dailyClosing, closingOfQueueItem, knownClosings, queueItems);
                    yield return (receiptEntries, receiptReferences, zNumber, tseData);

                    // Counts up only after a closing: with firstZNumber 5 and three closings, the
                    // groups get 5, 6 and 7.
                    zNumber++;
                    // A fresh list instead of Clear keeps the list already yielded to the caller
                    // intact.
                    receiptEntries = new List<ReceiptEntry>();
                }
            }
        }

        /// <summary>
        /// Returns a new object so tuples yielded earlier keep their values. Each field takes the
        /// Data of the first signature of its type, or else keeps the old value; a null signature
        /// list keeps all three.
        /// </summary>
        private static TseData UpdateTseData(TseData tseData, ReceiptResponse response)
        {
            string Find(long signatureType, string current) => response.ftSignatures?.FirstOrDefault(x => x.ftSignatureType == signatureType)?.Data ?? current;

            return new TseData
            {
                PublicKeyBase64 = Find(PUBLIC_KEY, tseData.PublicKeyBase64),
                SignAlgorithm = Find(SIGN_ALGORITHM, tseData.SignAlgorithm),
                TimeFormat = Find(TIME_FORMAT, tseData.TimeFormat)
            };
        }

        private static List<ReceiptReferencesGroupedData> GetReferences(List<ReceiptEntry> receiptEntries, List<ReceiptReferencesGroupedData> references, DailyClosing dailyClosing, Dictionary<Guid, DailyClosing> closingOfQueueItem, List<DailyClosing> knownClosings, Dictionary<Guid, ftQueueItem> queueItems)
        {
            var targets = new HashSet<Guid>(receiptEntries.Select(x => x.QueueItem.ftQueueItemId));
            // Only references whose target is in this group are returned, and each gets this
            // closing's Z number and moment as its target values.
            return references.Where(x => targets.Contains(x.TargetQueueItemId)).Select(x =>
            {
                var sourceClosing = FindClosing(x.SourceQueueItemId, closingOfQueueItem, knownClosings, queueItems);
                return new ReceiptReferencesGroupedData
                {
                    TargetQueueItemId = x.TargetQueueItemId,
                    TargetReceiptIdentification = x.TargetReceiptIdentification,
                    TargetReceiptCaseData = x.TargetReceiptCaseData,
                    TargetZNumber = dailyClosing.ZNumber,
                    TargetZMoment = dailyClosing.DailyClosingMoment,
                    SourceQueueItemId = x.SourceQueueItemId,
                    SourceReceiptIdentification = x.SourceReceiptIdentification,
                    SourceZNumber = sourceClosing?.ZNumber,
                    SourceZMoment = sourceClosing?.DailyClosingMoment
                };
            }).ToList();
        }

        /// <summary>
        /// The closing a source receipt belongs to: the one it was exported with, else the first
        /// known closing at or after its moment.
        /// </summary>
        private static DailyClosing FindClosing(Guid? sourceQueueItemId, Dictionary<Guid, DailyClosing> closingOfQueueItem, List<DailyClosing> knownClosings, Dictionary<Guid, ftQueueItem> queueItems)
        {
            if (sourceQueueItemId == null)
            {
                return null;
            }
            if (closingOfQueueItem.TryGetValue(sourceQueueItemId.Value, out var closing))
            {
                return closing;
            }
            // A source id with no queue item cannot be placed in time, so it gets no closing.
            if (!queueItems.TryGetValue(sourceQueueItemId.Value, out var source))
            {
                return null;
            }
            // Example: a source at 10:00 with known closings at 09:00, 18:00 and 23:00 the same
            // day gets the 18:00 closing; with none at or after its moment the result is null.
            return knownClosings.Where(x => x.DailyClosingMoment >= source.cbReceiptMoment).OrderBy(x => x.DailyClosingMoment).FirstOrDefault();
        }
    }
}
