/*
 * Runs a full DSFinV-K export. It loads the optional fallback master data once and builds a single
 * formatter shared by every closing. Daily closings are streamed from a splitter that reads the
 * journal, queue item, receipt reference and daily closing repositories. For each closing yielded
 * in the requested Z-number and time range, one export folder is written, with a log line before
 * and after. The first failure is logged as critical and rethrown, which ends the export.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Repositories;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.storage.V0;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK
{
    public class DSFinVKExporter
    {
        private readonly ILogger _logger;

        private readonly IDailyClosingRepository _dailyClosingRepository;
        private readonly IReadOnlyReceiptJournalRepository _receiptJournalRepository;
        private readonly IReadOnlyQueueItemRepository _queueItemRepository;
        private readonly IReadOnlyReceiptReferenceRepository _receiptReferenceRepository;
        private readonly IReadOnlyMasterDataConfiguration _fallbackMasterDataConfig;

        public DSFinVKExporter(ILogger logger, IReadOnlyReceiptJournalRepository receiptJournalRepository, IReadOnlyQueueItemRepository queueItemRepository, IReadOnlyReceiptReferenceRepository receiptReferenceRepository, IDailyClosingRepository dailyClosingRepository, IReadOnlyMasterDataConfiguration fallbackMasterDataConfig)
        {
            _logger = logger;

            _dailyClosingRepository = dailyClosingRepository;
            _receiptJournalRepository = receiptJournalRepository;
            _queueItemRepository = queueItemRepository;
            _receiptReferenceRepository = receiptReferenceRepository;
            _fallbackMasterDataConfig = fallbackMasterDataConfig;
        }

        public async Task ExportAsync(DSFinVKParameters parameters)
        {
            // These TSE settings only seed the splitter; the splitter yields its own TseData per
            // closing, and that yielded value is what reaches the formatter.
            var receiptIdentifiersTseData = new Common.Models.TseData
            {
                PublicKeyBase64 = parameters.PublicKeyBase64,
                SignAlgorithm = parameters.SignAlgorithm,
                TimeFormat = parameters.TimeFormat
            };

            var dailyClosingSplitter = new DailyClosingSplitter(_receiptJournalRepository, _queueItemRepository, _receiptReferenceRepository, _dailyClosingRepository, _logger, receiptIdentifiersTseData);

            // Without a configuration source the fallback is null, and the master data formatter
            // then keeps whatever master data the closing receipt carries.
            var fallbackMasterData = _fallbackMasterDataConfig is null ? null : await _fallbackMasterDataConfig.GetMasterDataConfiguration();

            // A single formatter, and with it a single set of module factories, is reused for
            // every closing in the loop.
            var formatter = new DSFinVKDailyClosingFormatter(_logger, parameters, fallbackMasterData);

            // The enumeration is asynchronous and lazy, so each closing is fully written before
            // the next one is read. The duplicate-skipping flag is passed straight to the
            // splitter.
            await foreach (var (receiptEntries, receiptReferences, zNumber, tseData) in dailyClosingSplitter.SplitByDailyClosingReceiptAsync(parameters.FirstZNumber, parameters.From, parameters.To, parameters.SkipDuplicatedReceipts))
            {
                try
                {
                    // Both log lines call Last, so every yielded group must hold at least one
                    // entry.
                    _logger.LogInformation($"Creating DSfinV-K for receipts before {receiptEntries.Last().ReceiptJournal.ftReceiptMoment}.");
                    await formatter.Process(receiptEntries, receiptReferences, zNumber, parameters.TargetDirectory, tseData);
                    _logger.LogInformation($"Finished creating DSfinV-K for receipts before {receiptEntries.Last().ReceiptJournal.ftReceiptMoment}.");
                }
                catch (Exception e)
                {
                    _logger.LogCritical(e, "An error occured while generating the DSFinV-K export.");
                    // A bare throw keeps the original stack trace and leaves the loop, so no later
                    // closing is exported, while folders already written stay on disk.
                    throw;
                }
            }
        }
    }
}
