/*
 * Writes the export folder for one daily closing. The folder name comes from the last receipt
 * entry. Each module formatter then runs over the same entries, references and TSE data in a fixed
 * order, and the index and DTD schema resources are copied into the folder last. The master data
 * formatter comes first in the list and calls Directory.CreateDirectory; the cashpoint closing
 * formatter does not, so it relies on running after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.ModuleFormatters;
using jalrobex.Exports.DSFinVK.ModuleFormatters.Interfaces;
using jalrobex.Exports.DSFinVK.Helpers;
using Microsoft.Extensions.Logging;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.storage.V0.MasterData;

namespace jalrobex.Exports.DSFinVK
{
    internal class DSFinVKDailyClosingFormatter
    {
        private const string SCHEMA_DIR = "Schema";
        private const string INDEX_FILENAME = "index.xml";
        private const string GDPDU_FILENAME = "gdpdu-01-09-2004.dtd";
        private const string EOL = "\r\n";

        private readonly IEnumerable<IModuleFormatter> _moduleFormatters;

        public DSFinVKDailyClosingFormatter(ILogger logger, DSFinVKParameters parameters, MasterDataConfiguration fallbackMasterData)
        {
            // The order of this list is the order in which the modules are written, so the master
            // data formatter, which creates the directory, must stay first.
            _moduleFormatters = new List<IModuleFormatter>
            {
                new MasterDataModuleFormatter(logger, parameters, fallbackMasterData),
                new SingleRecordingsFormatter(logger, parameters),
                new CashpointClosingFormatter(logger, parameters),
            };
        }

        public async Task Process(IList<ReceiptEntry> receiptEntries, List<ReceiptReferencesGroupedData> receiptReferences, long zNumber, string targetDirectory, TseData tseData)
        {
            // The last entry is treated as the daily closing receipt, and an empty list makes Last
            // throw.
            var receiptJournal = receiptEntries.Last().ReceiptJournal;
            var dailyClosingQueueItem = receiptEntries.Last().QueueItem;

            // The folder name is the journal receipt moment as yyyy-MM-dd, an underscore, then the
            // Z-number padded to at least five digits: Z-number 42 gives 00042, while 123456 keeps
            // all six digits.
            targetDirectory = Path.Combine(targetDirectory, $"{receiptJournal.ftReceiptMoment:yyyy-MM-dd}_{zNumber:D5}");

            foreach (var formatter in _moduleFormatters)
            {
                // Each formatter gets a fresh parameters object with the Z-number and the queue
                // item's receipt moment, which can differ from the journal moment used for the
                // folder name.
                await formatter.ProcessAsync(targetDirectory, receiptEntries, new DailyClosingParameters
                {
                    ZNumber = zNumber,
                    DailyClosingMoment = dailyClosingQueueItem.cbReceiptMoment
                }, receiptReferences, tseData);
            }

            // The schema files are written after all module files, and the CRLF value goes to the
            // resource helper as its line-ending argument.
            await AddSchemaFilesAsync(targetDirectory);
        }

        private async Task AddSchemaFilesAsync(string targetDirectory)
        {
            await ResourceHelper.WriteResourceToFileAsync(SCHEMA_DIR, INDEX_FILENAME, Path.Combine(targetDirectory, INDEX_FILENAME), EOL);
            await ResourceHelper.WriteResourceToFileAsync(SCHEMA_DIR, GDPDU_FILENAME, Path.Combine(targetDirectory, GDPDU_FILENAME), EOL);
        }
    }
}
