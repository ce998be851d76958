/*
 * Builds the master data module of one daily closing. It reads the state stored in the last
 * entry's receipt response, takes its master data and fills gaps from the configured fallback. It
 * then creates the target folder and writes seven CSV files in sequence: closing, location, cash
 * registers, an empty slaves file, agencies, VAT and TSE. Each file has its own factory, seeded
 * with the export parameters at construction and given the Z-number and closing moment per call.
 * The VAT file is built from the receipt entries alone, and the TSE file from the closing response
 * and TSE data rather than from master data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Factories.MasterData;
using jalrobex.Exports.DSFinVK.ModuleFormatters.Interfaces;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.Exports.DSFinVK.Models.MasterData;
using jalrobex.ifPOS.v1;
using jalrobex.storage.V0;
using jalrobex.storage.V0.MasterData;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK.ModuleFormatters
{
    public class MasterDataModuleFormatter : IModuleFormatter
    {
        private readonly ILogger _logger;
        private readonly CsvGenerator _csvGenerator;

        private readonly StammAbschlussFactory _stammAbschlussFactory;
        private readonly StammOrteFactory _stammOrteFactory;
        private readonly StammKassenFactory _stammKassenFactory;
        private readonly StammAgenturenFactory _stammAgenturenFactory;
        private readonly StammUstFactory _stammUstFactory;
        private readonly StammTSEFactory _stammTSEFactory;

        private readonly MasterDataConfiguration _fallbackMasterData;

        /// <summary>
        /// The factories are created once here and reused for every closing; only the cash register
        /// and VAT factories receive the logger.
        /// </summary>
        public MasterDataModuleFormatter(ILogger logger, DSFinVKParameters parameters, MasterDataConfiguration fallbackMasterData)
        {
            _logger = logger;
            _csvGenerator = new CsvGenerator();
            _stammAbschlussFactory = new StammAbschlussFactory(parameters);
            _stammOrteFactory = new StammOrteFactory(parameters);
            _stammKassenFactory = new StammKassenFactory(parameters, _logger);
            _stammAgenturenFactory = new StammAgenturenFactory(parameters);
            _stammUstFactory = new StammUstFactory(parameters, _logger);
            _stammTSEFactory = new StammTSEFactory(parameters);
            _fallbackMasterData = fallbackMasterData;
            
        }


        public async Task ProcessAsync(string targetDirectory, IList<ReceiptEntry> receiptEntries, DailyClosingParameters parameters, List<ReceiptReferencesGroupedData> receiptReferences = null, TseData tseData = null)
        {
            _logger.LogDebug("Creating master data module.");

            // The last entry is treated as the daily closing, and its response carries the
            // serialized state with the master data.
            var dailyClosingResponse = receiptEntries.Last().ReceiptResponse;

            var state = SerializationHelper.GetStateData(dailyClosingResponse);
            // If there is no state, masterData is null, and the enrichment below may replace it
            // with the fallback.
            var masterData = state?.MasterData;
            masterData = EnrichWithFallbackMasterData(masterData);

            // The folder is created before any file is written; CreateDirectory does nothing if
            // the folder already exists.
            Directory.CreateDirectory(targetDirectory);

            await CreateStammAbschlussFileAsync(targetDirectory, masterData, receiptEntries, parameters);
            await CreateStammOrteFileAsync(targetDirectory, masterData, parameters);
            await CreateStammKassenFileAsync(targetDirectory, masterData, receiptEntries, parameters);
            // The slaves file is always written and never has any rows.
            await CreateStammTerminalsFileAsync(targetDirectory);
            await CreateStammAgenturenFileAsync(targetDirectory, masterData, parameters);
            // VAT rows are derived from the receipt entries themselves, so the master data chosen
            // above does not affect this file.
            await CreateStammUstFileAsync(targetDirectory, receiptEntries, parameters);
            await CreateStammTSEFileAsync(targetDirectory, dailyClosingResponse, parameters, tseData);
            
            _logger.LogDebug("Finished creating master data module.");
        }
        
        /// <summary>
        /// The rules apply in order. If the receipt has no account and a fallback exists, the whole
        /// fallback replaces the receipt's master data, including its POS systems. Otherwise only
        /// blank parts are patched: an empty tax ID or VAT ID is taken from the fallback when the
        /// fallback's value is non-empty, and a missing or empty POS system list takes the
        /// fallback's list when that list has items. With no fallback, the input is returned
        /// unchanged, and it can be null.
        /// </summary>
        private MasterDataConfiguration EnrichWithFallbackMasterData(MasterDataConfiguration masterData)
        {
            if (masterData?.Account == null && _fallbackMasterData != null)
            {
                _logger.LogWarning($"No master data detected in daily closing receipt, using fallback data from configuration.");
                masterData = _fallbackMasterData;
            }

            if ((masterData?.Account != null) && string.IsNullOrEmpty(masterData.Account.TaxId))
            {
                if (!string.IsNullOrEmpty(_fallbackMasterData?.Account?.TaxId))
                {
                    _logger.LogWarning($"No tax ID was set in the daily closing receipt, using fallback data from configuration.");
                    // This writes into the deserialized state object; when masterData is already
                    // the fallback, the value is assigned to itself.
                    masterData.Account.TaxId = _fallbackMasterData.Account.TaxId;
                }
            }

            if ((masterData?.Account != null) && string.IsNullOrEmpty(masterData.Account.VatId))
            {
                if (!string.IsNullOrEmpty(_fallbackMasterData?.Account?.VatId))
                {
                    _logger.LogWarning($"No VAT ID was set in the daily closing receipt, using fallback data from configuration.");
                    masterData.Account.VatId = _fallbackMasterData.Account.VatId;
                }
            }
            
            // The assignment below needs a fallback with POS systems. masterData cannot be null at
            // that point, because a null masterData with any non-null fallback was already
            // replaced by it in the first step.
            if (masterData?.PosSystems == null || !masterData.PosSystems.Any())
            {
                if (_fallbackMasterData?.PosSystems != null && _fallbackMasterData.PosSystems.Any())
                {
                    _logger.LogWarning($"No POS systems detected in daily closing receipt, using fallback data from configuration.");
                    // The list is shared by reference with the fallback, not copied.
                    masterData.PosSystems = _fallbackMasterData.PosSystems;
                }
            }

            return masterData;
        }

        private async Task CreateStammAbschlussFileAsync(string targetDirectory, MasterDataConfiguration masterData, IList<ReceiptEntry> receiptEntries, DailyClosingParameters parameters)
        {
            var entity = _stammAbschlussFactory.Create(masterData, receiptEntries, parameters.ZNumber, parameters.DailyClosingMoment);
            // The closing file holds exactly one row, wrapped in an array for the generator, and
            // the location and TSE files do the same.
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "cashpointclosing.csv"), new[] {entity});
        }
        
        private async Task CreateStammOrteFileAsync(string targetDirectory, MasterDataConfiguration masterData, DailyClosingParameters parameters)
        {
            var entity = _stammOrteFactory.Create(masterData, parameters.ZNumber, parameters.DailyClosingMoment);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "location.csv"), new[] {entity});
        }
        
        private async Task CreateStammKassenFileAsync(string targetDirectory, MasterDataConfiguration masterData, IList<ReceiptEntry> receiptEntries, DailyClosingParameters parameters)
        {
            var entities = _stammKassenFactory.Create(masterData, receiptEntries, parameters.ZNumber, parameters.DailyClosingMoment);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "cashregister.csv"), entities);
        }
        
        private async Task CreateStammTerminalsFileAsync(string targetDirectory)
        {
            var entities = new List<StammTerminal>();
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "slaves.csv"), entities);
        }
        
        private async Task CreateStammAgenturenFileAsync(string targetDirectory, MasterDataConfiguration masterData, DailyClosingParameters parameters)
        {
            var entities = _stammAgenturenFactory.Create(masterData, parameters.ZNumber, parameters.DailyClosingMoment);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "pa.csv"), entities);
        }
        
        private async Task CreateStammUstFileAsync(string targetDirectory, IList<ReceiptEntry> receiptEntries, DailyClosingParameters parameters)
        {
            var entities = _stammUstFactory.Create(receiptEntries, parameters.ZNumber, parameters.DailyClosingMoment);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "vat.csv"), entities);
        }

        private async Task CreateStammTSEFileAsync(string targetDirectory, ReceiptResponse dailyClosingResponse, DailyClosingParameters parameters, TseData tseData)
        {
            var entity = _stammTSEFactory.Create(dailyClosingResponse, parameters.ZNumber, parameters.DailyClosingMoment, tseData);
            // The TSE row comes from the closing response and the TSE data, which is null when a
            // caller relies on the parameter default.
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "tse.csv"), new[] {entity});
        }
    }
}
