/*
 * Writes the single-recordings part of a DSFinV-K export for one daily closing as a set of CSV
 * files in the target directory, one per record type. The constructor builds one row factory per
 * record type from the export parameters. ProcessAsync then picks which receipts to export and
 * calls the file writers one after another, each turning receipts into rows through its factory
 * and handing them to the shared CsvGenerator. The Z-number and closing moment from
 * DailyClosingParameters are passed to every per-receipt factory call, while references arrive
 * pre-grouped from the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Factories.SingleRecordings;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.SingleRecordings;
using jalrobex.Exports.DSFinVK.ModuleFormatters.Interfaces;
using jalrobex.Exports.DSFinVK.Extensions;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK.ModuleFormatters
{
    public class SingleRecordingsFormatter : IModuleFormatter
    {
        private readonly ILogger _logger;
        private readonly CsvGenerator _csvGenerator;
        private readonly BonposFactory _bonposFactory;
        private readonly BonposUstFactory _bonposUstFactory;
        private readonly BonposZusatzinfoFactory _bonposZusatzInfoFactory;
        private readonly BonkopfFactory _bonkopfFactory;
        private readonly BonkopfUstFactory _bonkopfUstFactory;
        private readonly BonkopfAbrKreisFactory _bonkopfAbrKreisFactory;
        private readonly BonkopfZahlartFactory _bonkopfZahlartFactory;
        private readonly BonReferenzFactory _bonReferenzFactory;
        private readonly TseTransaktionFactory _tseTransaktionFactory;
        /// <summary>
        /// Copied from the parameters at construction; Off suppresses references.csv.
        /// </summary>
        private readonly ReferencesLookUpType _referencesLookUpTyp;

        /// <summary>
        /// When true, the six files built from the selected receipts cover every receipt rather
        /// than only process-type ones.
        /// </summary>
        private readonly bool _includeOrders;

        /// <summary>
        /// Each factory receives the same parameters object, and the later ones read _logger, which
        /// is assigned on the line above them.
        /// </summary>
        public SingleRecordingsFormatter(ILogger logger, DSFinVKParameters parameters)
        {
            _logger = logger;
            _csvGenerator = new CsvGenerator();
            _bonposFactory = new BonposFactory(parameters, logger);
            _bonposUstFactory = new BonposUstFactory(parameters, _logger);
            _bonposZusatzInfoFactory = new BonposZusatzinfoFactory(parameters, _logger);
            _bonkopfFactory = new BonkopfFactory(parameters);
            _bonkopfUstFactory = new BonkopfUstFactory(parameters, _logger);
            _bonkopfAbrKreisFactory = new BonkopfAbrKreisFactory(parameters);
            _bonkopfZahlartFactory = new BonkopfZahlartFactory(parameters);
            _bonReferenzFactory = new BonReferenzFactory(parameters);
            _tseTransaktionFactory = new TseTransaktionFactory(parameters);
            _referencesLookUpTyp = parameters.ReferencesLookUpType;
            _includeOrders = parameters.IncludeOrders;
        }

        /// <summary>
        /// receiptEntries is enumerated several times, once per file, so it must not change while
        /// this runs.
        /// </summary>
        public async Task ProcessAsync(string targetDirectory, IList<ReceiptEntry> receiptEntries,
                                       DailyClosingParameters parameters,
                                       List<ReceiptReferencesGroupedData> receiptReferences,
                                       TseData tseData)
        {
            _logger.LogDebug($"Creating single recordings module to {targetDirectory}.");
            // Creates the directory and any missing parents so the CSV writes below have a target;
            // it does nothing if the directory already exists.
            Directory.CreateDirectory(targetDirectory);
            // Filtering is lazy: the Where runs again each time a file writer enumerates the
            // sequence, and not at all when orders are included. For example, with three entries
            // of which two are process-type, each of the six files below sees two receipts unless
            // _includeOrders is set, and then all three.
            var kassenbelege = GetKassenBelegReceipts(receiptEntries);

            if (_includeOrders)
            {
                kassenbelege = receiptEntries;
            }

            // The files are written one at a time in this order; each awaits its CsvGenerator call
            // before the next starts.
            await CreateBonposFileAsync(targetDirectory, kassenbelege, parameters);
            await CreateBonposUstFileAsync(targetDirectory, kassenbelege, parameters);
            await CreateBonposZusatzInfoFileAsync(targetDirectory, kassenbelege, parameters);
            await CreateBonposPreisfindungFileAsync(targetDirectory);
            await CreateBonkopfFileAsync(targetDirectory, kassenbelege, parameters);
            await CreateBonkopfUstFileAsync(targetDirectory, kassenbelege, parameters);
            await CreateBonkopfZahlartFileAsync(targetDirectory, kassenbelege, parameters);
            // References come from the caller's grouped data, not from the selected receipts.
            await CreateBonreferenzenFileAsync(targetDirectory, receiptReferences);
            // The TSE and allocation-group files always take every entry, ignoring the
            // process-type filter and _includeOrders.
            await CreateTseTransaktionFileAsync(targetDirectory, receiptEntries, parameters);
            await CreateBonkopfAbrKreisFileAsync(targetDirectory, receiptEntries, parameters);

            _logger.LogDebug("Finished creating single recordings module.");

        }

        private async Task CreateBonposFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> receipts,
                                                 DailyClosingParameters parameters)
        {
            // SelectMany flattens the rows each receipt yields into one sequence; the factory only
            // runs as that sequence is enumerated.
            var bonposEnumerable = receipts.SelectMany(x => _bonposFactory.Create(x, parameters.ZNumber, parameters.DailyClosingMoment));
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "lines.csv"), bonposEnumerable);
        }

        private async Task CreateBonposUstFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> receipts,
                                                  DailyClosingParameters parameters)
        {
            var bonposUstEnumerable = receipts.SelectMany(x => _bonposUstFactory.Create(x, parameters.ZNumber, parameters.DailyClosingMoment));

            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "lines_vat.csv"), bonposUstEnumerable);
        }

        private async Task CreateBonposZusatzInfoFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> receipts,
                                                           DailyClosingParameters parameters)
        {
            var bonposZusatzInfoEnumerable = receipts.SelectMany(x => _bonposZusatzInfoFactory.Create(x, parameters.ZNumber, parameters.DailyClosingMoment));
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "subitems.csv"), bonposZusatzInfoEnumerable);
        }

        private async Task CreateBonposPreisfindungFileAsync(string targetDirectory)
        {
            // No price-determination rows are built here; the writer always receives an empty list
            // for itemamounts.csv.
            var bonposPreisfindung = new List<BonposPreisfindung>();

            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "itemamounts.csv"), bonposPreisfindung);
        }

        private async Task CreateTseTransaktionFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> dailyReceipts,
                                                         DailyClosingParameters parameters)
        {
            // Unlike the lines files, rows are collected eagerly into a list, so every factory
            // call finishes before WriteAsync starts.
            var transactionTseEntries = new List<TseTransaktion>();

            foreach (var dailyReceipt in dailyReceipts)
            {
                transactionTseEntries.AddRange(_tseTransaktionFactory.Create(dailyReceipt, parameters.ZNumber, parameters.DailyClosingMoment));
            }
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "transactions_tse.csv"), transactionTseEntries);
        }

        private async Task CreateBonkopfFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> receipts,
                                                  DailyClosingParameters parameters)

        {
            var bonkopfEntries = new List<Bonkopf>();
            foreach (var entry in receipts)
            {
                // The factory can return null; those entries get no row in transactions.csv.
                var bonkopf = _bonkopfFactory.Create(entry, parameters.ZNumber, parameters.DailyClosingMoment);
                if (bonkopf != null)
                {
                    bonkopfEntries.Add(bonkopf);
                }
            }
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "transactions.csv"), bonkopfEntries);
        }

        private async Task CreateBonkopfUstFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> receipts,
                                                  DailyClosingParameters parameters)
        {
            var bonkopfUstEntries = new List<BonkopfUst>();

            foreach (var entry in receipts)
            {
                // One receipt may contribute zero or more VAT rows.
                bonkopfUstEntries.AddRange(_bonkopfUstFactory.Create(entry, parameters.ZNumber, parameters.DailyClosingMoment));
            }
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "transactions_vat.csv"), bonkopfUstEntries);
        }

        private async Task CreateBonkopfAbrKreisFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> dailyReceipts,
                                                          DailyClosingParameters parameters)
        {
            var bonkopfAbrKreisEntries = new List<BonkopfAbrKreis>();
            foreach(var dailyReceipt in dailyReceipts)
            {
                bonkopfAbrKreisEntries.AddRange(_bonkopfAbrKreisFactory.Create(dailyReceipt, parameters.ZNumber, parameters.DailyClosingMoment));
            }
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "allocation_groups.csv"), bonkopfAbrKreisEntries);
        }

        private async Task CreateBonkopfZahlartFileAsync(string targetDirectory, IEnumerable<ReceiptEntry> receipts,
                                                  DailyClosingParameters parameters)
        {
            var bonkopfZahlartEntries = new List<BonkopfZahlart>();

            foreach (var entry in receipts)
            {
                // A receipt adds as many payment rows as its factory returns, including none.
                bonkopfZahlartEntries.AddRange(_bonkopfZahlartFactory.Create(entry, parameters.ZNumber, parameters.DailyClosingMoment));
            }
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "datapayment.csv"), bonkopfZahlartEntries);
        }

        private async Task CreateBonreferenzenFileAsync(string targetDirectory, List<ReceiptReferencesGroupedData> receiptReferences)
        {
            // With lookups off, no references.csv is produced at all, not even an empty one.
            if (_referencesLookUpTyp == ReferencesLookUpType.Off)
            {
                return;
            }

            // A null list also skips the file; an empty list still reaches the factory and the
            // writer.
            if (receiptReferences == null)
            {
                return;
            }

            // References are built from the grouped data as a whole, not per receipt, so no
            // Z-number or closing moment is passed.
            var bonreferences = _bonReferenzFactory.Create(receiptReferences);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "references.csv"), bonreferences);

        }

        private IEnumerable<ReceiptEntry> GetKassenBelegReceipts(IEnumerable<ReceiptEntry> dailyReceipts)
        {
            // Keeps entries whose ReceiptRequest passes IsReceiptProcessType; the check runs
            // lazily, once per enumeration.
            return dailyReceipts.Where(x => x.ReceiptRequest.IsReceiptProcessType());
        }
    }
}
