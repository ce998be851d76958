/*
 * Builds the cashpoint closing module of one daily closing. Only receipt requests whose bon type
 * is "Beleg" are kept. Three factories turn them into business case, payment and cash-per-currency
 * rows, and a shared CSV generator writes each set into the target folder. Every factory also
 * receives the closing's Z-number and moment, taken from the per-closing parameters. The folder is
 * not created here, so it must exist before this runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Csv;
using jalrobex.Exports.DSFinVK.Extensions;
using jalrobex.Exports.DSFinVK.Factories.CashpointClosing;
using jalrobex.Exports.DSFinVK.ModuleFormatters.Interfaces;
using jalrobex.Exports.DSFinVK.Models;
using Microsoft.Extensions.Logging;

namespace jalrobex.Exports.DSFinVK.ModuleFormatters
{
    public class CashpointClosingFormatter : IModuleFormatter
    {
        private readonly ILogger _logger;
        private readonly CsvGenerator _csvGenerator;
        private readonly ZGVTypFactory _gvTypFactory;
        private readonly ZZahlartFactory _zahlartFactory;
        private readonly ZWaehrungenFactory _waehrungenFactory;


        public CashpointClosingFormatter(ILogger logger, DSFinVKParameters parameters)
        {
            _logger = logger;
            // One generator writes all three files, and the factories are built from the
            // export-wide parameters, so they are created once and reused for each closing this
            // formatter handles.
            _csvGenerator = new CsvGenerator();
            _gvTypFactory = new ZGVTypFactory(parameters, _logger);
            _zahlartFactory = new ZZahlartFactory(parameters);
            _waehrungenFactory = new ZWaehrungenFactory(parameters);
        }


        public async Task ProcessAsync(string targetDirectory, IList<ReceiptEntry> receiptEntries, DailyClosingParameters parameters, List<ReceiptReferencesGroupedData> receiptReferences, TseData tseData)
        {
            _logger.LogDebug("Creating cashpoint closing module to " + targetDirectory + ".");

            // The query is deferred, so each factory that enumerates it runs the Select and Where
            // over receiptEntries again. Requests of any other bon type appear in none of the
            // three files.
            var requests = receiptEntries.Select(x => x.ReceiptRequest).Where(x => x.GetBonType() == "Beleg");

            // The files are written one after another; if one write throws, the later files of
            // this module are not written.
            await CreateBusinessCasesFileAsync(targetDirectory, requests, parameters);
            await CreatePaymentFileAsync(targetDirectory, requests, parameters);
            await CreateCashPerCurrencyFileAsync(targetDirectory, requests, parameters);

            _logger.LogDebug("Finished creating cashpoint closing module.");
        }

        
        private async Task CreateBusinessCasesFileAsync(string targetDirectory, IEnumerable<ifPOS.v1.ReceiptRequest> requests, DailyClosingParameters parameters)
        {
            // The business case rows are grouped under this closing's Z-number and moment, the
            // same pair the payment and currency rows below receive.
            var entities = _gvTypFactory.Create(requests, parameters.ZNumber, parameters.DailyClosingMoment);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "businesscases.csv"), entities);
        }
        
        private async Task CreatePaymentFileAsync(string targetDirectory, IEnumerable<ifPOS.v1.ReceiptRequest> requests, DailyClosingParameters parameters)
        {
            var entities = _zahlartFactory.Create(requests, parameters.ZNumber, parameters.DailyClosingMoment);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "payment.csv"), entities);
        }
        
        private async Task CreateCashPerCurrencyFileAsync(string targetDirectory, IEnumerable<ifPOS.v1.ReceiptRequest> requests, DailyClosingParameters parameters)
        {
            var entities = _waehrungenFactory.Create(requests, parameters.ZNumber, parameters.DailyClosingMoment);
            await _csvGenerator.WriteAsync(Path.Combine(targetDirectory, "cash_per_currency.csv"), entities);
        }
    }
}
