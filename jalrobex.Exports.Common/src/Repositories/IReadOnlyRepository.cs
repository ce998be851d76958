/*
 * Declares three read-only contracts, each returning one enumerable sequence of its record type,
 * with no filtering or write members.
 */
using System.Collections.Generic;
using jalrobex.Exports.Common.Models;
using jalrobex.storage.V0;

namespace jalrobex.Exports.Common.Repositories
{
    public interface IReadOnlyQueueItemRepository
    {
        IEnumerable<ftQueueItem> GetEnumerable();
    }

    public interface IReadOnlyReceiptJournalRepository
    {
        IEnumerable<ftReceiptJournal> GetEnumerable();
    }

    public interface IReadOnlyReceiptReferenceRepository
    {
        /// <summary>
        /// Yields a type from the exports models namespace, not a storage entity.
        /// </summary>
        IEnumerable<ReceiptReferencesGroupedData> GetEnumerable();
    }
}
