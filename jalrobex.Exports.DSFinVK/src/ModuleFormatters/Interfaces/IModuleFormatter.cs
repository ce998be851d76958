/*
 * Contract for a formatter writing its module's output into a target directory from receipt
 * entries, closing parameters, receipt references and TSE data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.DSFinVK.Models;

namespace jalrobex.Exports.DSFinVK.ModuleFormatters.Interfaces
{
    public interface IModuleFormatter
    {
        Task ProcessAsync(string targetDirectory, IList<ReceiptEntry> receiptEntries, DailyClosingParameters parameters, List<ReceiptReferencesGroupedData> receiptReferences, TseData tseData);
    }
}
