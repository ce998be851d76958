/*
 * Tests the daily-closing splitter and two DSFinV-K row factories without storage. The test class
 * itself implements the four repository interfaces the splitter reads and writes, so Receipt calls
 * fill the lists and Split passes this instance for every repository. In these tests a closing is
 * a receipt with case 7; the splitter yields one group per closing inside the TimeStamp range,
 * with its entries, references, z-number and TSE data. The last two tests build BonReferenzFactory
 * and TseTransaktionFactory rows straight from hand-made inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jalrobex.Exports.Common.Helpers;
using jalrobex.Exports.Common.Models;
using jalrobex.Exports.Common.Repositories;
using jalrobex.Exports.DSFinVK.Factories.SingleRecordings;
using jalrobex.Exports.DSFinVK.Models;
using jalrobex.ifPOS.v1;
using jalrobex.storage.V0;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace jalrobex.Exports.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the lists start empty every time and data
    /// never leaks between tests.
    /// </summary>
    public class SplitterTests : IReadOnlyQueueItemRepository, IReadOnlyReceiptJournalRepository, IReadOnlyReceiptReferenceRepository, IDailyClosingRepository
    {
        /// <summary>
        /// The splitter reads a signature of this type as the TSE public key; a receipt carrying
        /// one replaces the key passed to it.
        /// </summary>
        private const long PUBLIC_KEY = 0x444500000000001E;
        private readonly List<ftQueueItem> _queueItems = new List<ftQueueItem>();
        private readonly List<ftReceiptJournal> _journal = new List<ftReceiptJournal>();
        private readonly List<ReceiptReferencesGroupedData> _references = new List<ReceiptReferencesGroupedData>();
        private readonly List<DailyClosing> _closings = new List<DailyClosing>();

        IEnumerable<ftQueueItem> IReadOnlyQueueItemRepository.GetEnumerable() => _queueItems;
        IEnumerable<ftReceiptJournal> IReadOnlyReceiptJournalRepository.GetEnumerable() => _journal;
        IEnumerable<ReceiptReferencesGroupedData> IReadOnlyReceiptReferenceRepository.GetEnumerable() => _references;
        IEnumerable<DailyClosing> IDailyClosingRepository.GetEnumerable() => _closings;
        /// <summary>
        /// InsertOrUpdate only appends, so the first test can read from _closings which closings
        /// the splitter stored and in what order.
        /// </summary>
        void IDailyClosingRepository.InsertOrUpdate(DailyClosing dailyClosing) => _closings.Add(dailyClosing);

        /// <summary>
        /// Adds a queue item with the serialized request and response, plus a journal entry with
        /// the same id. timeStamp is both the journal TimeStamp and the hour offset of both
        /// moments, so calls need not come in time order. The id is returned so references can
        /// point at the receipt.
        /// </summary>
        private Guid Receipt(int timeStamp, long receiptCase, string identification, string publicKey = null)
        {
            var id = Guid.NewGuid();
            var signatures = publicKey == null ? new SignaturItem[0] : new[] { new SignaturItem { ftSignatureType = PUBLIC_KEY, Data = publicKey } };
            _queueItems.Add(new ftQueueItem
            {
                ftQueueItemId = id,
                cbReceiptMoment = new DateTime(2026, 12, 1).AddHours(timeStamp),
                request = JsonConvert.SerializeObject(new ReceiptRequest { ftReceiptCase = receiptCase }),
                response = JsonConvert.SerializeObject(new ReceiptResponse { ftReceiptIdentification = identification, ftSignatures = signatures })
            });
            _journal.Add(new ftReceiptJournal { ftQueueItemId = id, TimeStamp = timeStamp, ftReceiptMoment = new DateTime(2026, 12, 1).AddHours(timeStamp) });
            return id;
        }

        private async Task<List<(List<ReceiptEntry> receiptEntries, List<ReceiptReferencesGroupedData> receiptReferences, long zNumber, TseData tseData)>> Split(long from, long to, bool skipDuplicatedReceipts = false)
        {
            var splitter = new DailyClosingSplitter(this, this, this, this, NullLogger.Instance, new TseData { PublicKeyBase64 = "parameter-key" });
            var groups = new List<(List<ReceiptEntry>, List<ReceiptReferencesGroupedData>, long, TseData)>();
            // 7 is the z-number given to the first closing found in range; the tests expect later
            // closings to count up from it (7, then 8).
            await foreach (var group in splitter.SplitByDailyClosingReceiptAsync(7, from, to, skipDuplicatedReceipts))
            {
                groups.Add(group);
            }
            return groups;
        }

        [Fact]
        public async Task Journal_IsCutAfterEachDailyClosingWithinFromAndTo()
        {
            // ft5# is added before ft4#, yet the result lists ft4# first, so the splitter is
            // expected to order entries by TimeStamp, not by insertion.
            Receipt(1, 1, "ft1#");
            Receipt(2, 7, "ft2#");
            Receipt(3, 1, "ft3#", publicKey: "receipt-key");
            Receipt(5, 7, "ft5#");
            Receipt(4, 1, "ft4#");
            Receipt(6, 1, "ft6#");
            Receipt(7, 7, "ft7#");

            // Range 2..6 traced: ft1# (1) is outside; closing ft2# (2) forms group one alone;
            // ft3#, ft4# and closing ft5# (3 to 5) form group two; ft6# (6) is in range but no
            // closing follows it there, so it is not yielded.
            var groups = await Split(from: 2, to: 6);

            Assert.Equal(new[] { "ft2#", "ft3# ft4# ft5#" }, groups.Select(g => string.Join(" ", g.receiptEntries.Select(e => e.ReceiptResponse.ftReceiptIdentification))));
            Assert.Equal(new long[] { 7, 8 }, groups.Select(g => g.zNumber));
            // Group one keeps the key passed to the splitter; group two uses "receipt-key" from
            // ft3#'s signature.
            Assert.Equal(new[] { "parameter-key", "receipt-key" }, groups.Select(g => g.tseData.PublicKeyBase64));
            Assert.Equal(new long[] { 7, 8 }, _closings.Select(c => c.ZNumber));
        }

        [Theory]
        [InlineData(true, "ft1# ft2#")]
        [InlineData(false, "ft1# ft1# ft2#")]
        public async Task DuplicatedReceipts_AreDroppedOnlyWhenAsked(bool skip, string expected)
        {
            Receipt(1, 1, "ft1#");
            // Both receipts carry identification "ft1#"; with skipDuplicatedReceipts the second
            // one is dropped.
            Receipt(2, 1, "ft1#");
            Receipt(3, 7, "ft2#");

            var group = (await Split(0, 10, skip)).Single();

            Assert.Equal(expected, string.Join(" ", group.receiptEntries.Select(e => e.ReceiptResponse.ftReceiptIdentification)));
        }

        [Fact]
        public async Task References_GetTheZNumbersOfTheirSourceAndTargetClosings()
        {
            var earlier = Receipt(1, 1, "ft1#");
            // This stored closing, z-number 3, lies between ft1# (hour 1) and ft2# (hour 2).
            _closings.Add(new DailyClosing { ZNumber = 3, DailyClosingMoment = new DateTime(2026, 12, 1, 1, 30, 0) });
            var unclosed = Receipt(2, 1, "ft2#");
            var sameDay = Receipt(3, 1, "ft3#");
            var voided = Receipt(4, 0x40001, "ft4#");
            var returned = Receipt(5, 1, "ft5#");
            Receipt(6, 7, "ft6#");
            var later = Receipt(7, 1, "ft7#");
            _references.Add(new ReceiptReferencesGroupedData { TargetQueueItemId = voided, SourceQueueItemId = sameDay, SourceReceiptIdentification = "ft3#", TargetReceiptIdentification = "ft4#" });
            _references.Add(new ReceiptReferencesGroupedData { TargetQueueItemId = returned, SourceQueueItemId = earlier, SourceReceiptIdentification = "ft1#", TargetReceiptIdentification = "ft5#" });
            _references.Add(new ReceiptReferencesGroupedData { TargetQueueItemId = returned, SourceQueueItemId = unclosed, SourceReceiptIdentification = "ft2#", TargetReceiptIdentification = "ft5#" });
            _references.Add(new ReceiptReferencesGroupedData { TargetQueueItemId = later, SourceQueueItemId = sameDay, SourceReceiptIdentification = "ft3#", TargetReceiptIdentification = "ft7#" });

            // Range 3..10 traced: ft3# to closing ft6# form the single group with z-number 7; ft7#
            // follows no closing in range, so the reference targeting it is left out and three
            // remain.
            var references = (await Split(3, 10)).Single().receiptReferences;

            // A source in the same group gets 7, ft1# gets 3 from the stored closing, and ft2#,
            // outside the range and after closing 3, gets null.
            Assert.Equal(new long?[] { 7, 3, null }, references.Select(r => r.SourceZNumber));
            Assert.All(references, r => Assert.Equal(7, r.TargetZNumber));
            var rows = new BonReferenzFactory(new DSFinVKParameters { CashboxIdentification = "K1" }).Create(references).ToList();
            // A null source z-number becomes an empty REF_Z_NR, as in the last row.
            Assert.Equal(new[] { "ft4#>ft3#@7", "ft5#>ft1#@3", "ft5#>ft2#@" }, rows.Select(r => $"{r.BON_ID}>{r.REF_BON_ID}@{r.REF_Z_NR}"));
        }

        [Fact]
        public void ExternalReferences_AreReadFromTheTargetsCaseData()
        {
            var factory = new BonReferenzFactory(new DSFinVKParameters { CashboxIdentification = "K1" });
            // Only the first reference is expected to yield a row: its target case data JSON
            // supplies REF_TYP, REF_BON_ID and REF_Z_NR. Unparsable case data and a null source
            // give no row, so Single holds.
            var references = new List<ReceiptReferencesGroupedData>
            {
                new ReceiptReferencesGroupedData { TargetReceiptIdentification = "ft9#", SourceReceiptIdentification = "X-1", TargetReceiptCaseData = "{\"RefType\":\"ExterneRechnung\",\"RefReceiptId\":\"R-77\",\"RefClosingNr\":12}" },
                new ReceiptReferencesGroupedData { TargetReceiptIdentification = "ft9#", SourceReceiptIdentification = "X-2", TargetReceiptCaseData = "not json" },
                new ReceiptReferencesGroupedData { TargetReceiptIdentification = "ft9#", SourceReceiptIdentification = null }
            };

            var row = factory.Create(references).Single();

            Assert.Equal("ExterneRechnung R-77 12", $"{row.REF_TYP} {row.REF_BON_ID} {row.REF_Z_NR}");
        }

        [Fact]
        public void ZeroReceipt_MergedLastSignatureBlock_IsSplitAtTheProcessType()
        {
            // ORs the type into the same high bits the other cases use.
            SignaturItem S(long type, string data) => new SignaturItem { ftSignatureType = 0x4445000000000000 | type, Data = data };
            // Builds two complete blocks of the same signature types, numbered "1" and "2",
            // flattened into one array; the public key signature is appended after both.
            var signatures = new[] { "1", "2" }.SelectMany(n => new[] { S(0x10, n), S(0x11, n), S(0x12, "2026-12-01T10:00:00.000Z"), S(0x13, "2026-12-01T10:00:01.000Z"), S(0x16, "sig" + n), S(0x14, "Kassenbeleg-V1") });
            var entry = new ReceiptEntry { ReceiptRequest = new ReceiptRequest { ftReceiptCase = 0x4445000000000002 }, ReceiptResponse = new ReceiptResponse { ftSignatures = signatures.Append(S(0x1E, "key")).ToArray() } };

            var row = new TseTransaktionFactory(new DSFinVKParameters()).Create(entry, 1, DateTime.UtcNow).Single();

            // One row is expected, taking its transaction number and signature from the first
            // block, not from later values of the same types.
            Assert.Equal("1 sig1", $"{row.TSE_TANR} {row.TSE_TA_SIG}");
        }
    }
}
